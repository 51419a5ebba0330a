/*
 * Calls trading-gateway functions over an account connection and converts JSON replies into
 * DataTables. DoTrade gets a connection from AccountManager and locks it so only one call runs on
 * it at a time. It runs the native call into a fixed-size buffer and always hands the connection
 * back. Callers read Result through GetDataTableFromResult.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quant.Common;
using Quant.Common.Models;
using Quant.Core;
using Quant.UnifiedApi;

namespace Quant.Services
{
	/// <summary>
	/// 交易网关的功能调用：参数为 key:value,key:value，应答为JSON记录数组，出错时为 ErrCode=n,ErrMsg=...
	/// </summary>
	public static partial class StockApi
	{
		/// <summary>
		/// Size of the reply buffer, passed to the native call as its limit.
		/// </summary>
		private const int ResultCapacity = 256 * 1024;

		/// <summary>
		/// 最近一次调用的错误
		/// </summary>
		public static string LastError { get; private set; }

		public static void Error(string text)
		{
			LastError = text;
		}

		/// <summary>
		/// 调用功能号：fixedParameter 不为空时与 parameter 合并调用；needAccount 为 true 时须资金账号已登录
		/// </summary>
		public static DataResult DoTrade(string funcid, string parameter, string fixedParameter = "", int timeout = 10, bool needAccount = true)
		{
			DataResult result = new DataResult();
			ConnectionObject connection = AccountManager.GetConnection(timeout, needAccount);
			if (connection == null)
			{
				result.Error = LocaleHelper.GetString("LAccountNotLogin", AccountManager.Account.FundID);
				LogHelper.Error(string.Format("function {0}, {1}", funcid, result.Error));
				return result;
			}
			try
			{
				// timeout is in seconds, so 10 waits up to 10000 ms for another call on the same
				// connection to finish; the outer finally still releases the connection on this
				// early return.
				if (!Monitor.TryEnter(connection, timeout * 1000))
				{
					result.Error = string.Format("function {0} execute timeout {1} seconds", funcid, timeout);
					LogHelper.Error(result.Error);
					return result;
				}
				try
				{
					LogHelper.Debug(string.Format("function {0} started\r\nparameters: {1}", funcid, parameter));
					StringBuilder text = new StringBuilder(ResultCapacity);
					int rc = string.IsNullOrEmpty(fixedParameter)
						? TradeService.DoTrade(connection.Handle, funcid, parameter, text, ResultCapacity)
						: TradeService.DoTradeWithFixedParameter(connection.Handle, funcid, fixedParameter, parameter, text, ResultCapacity);
					if (rc == 0)
					{
						result.IsSuccess = true;
						result.Result = text.ToString();
					}
					else
					{
						if (rc == -2)
						{
							// On -2 the connection's handle is cleared before the connection goes
							// back to AccountManager.
							connection.Handle = IntPtr.Zero;
						}
						string error = text.ToString();
						int index = error.IndexOf("ErrMsg=", StringComparison.Ordinal);
						// Example: "ErrCode=5,ErrMsg=no funds" gives Error "no funds", since 7
						// skips "ErrMsg="; LastError keeps the whole text.
						result.Error = index < 0 ? error : error.Substring(index + 7);
						Error(error);
						LogHelper.Error(string.Format("function {0}, {1}", funcid, error));
					}
				}
				finally
				{
					Monitor.Exit(connection);
				}
			}
			finally
			{
				AccountManager.ReleaseConnection(connection);
			}
			return result;
		}

		/// <summary>
		/// 网关应答的JSON记录数组转为表，列均为文本
		/// </summary>
		public static DataTable GetDataTableFromResult(object result)
		{
			string text = result as string;
			DataTable table = new DataTable();
			try
			{
				// A non-string or empty result deserializes to null and gives an empty table. A
				// parse error or a row that is not an object is logged, and the rows added so far
				// are returned.
				JArray rows = JsonConvert.DeserializeObject<JArray>(text == null ? "" : text, new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal });
				foreach (JObject row in rows == null ? new JArray() : rows)
				{
					foreach (JProperty property in row.Properties())
					{
						// Columns are added as new property names appear, so earlier rows hold
						// DBNull in later columns; [{"a":1},{"a":2,"b":"x"}] gives row 1 a b of
						// DBNull.
						if (!table.Columns.Contains(property.Name))
						{
							table.Columns.Add(property.Name);
						}
					}
					DataRow dataRow = table.NewRow();
					foreach (JProperty property in row.Properties())
					{
						JValue value = property.Value as JValue;
						// JSON null becomes DBNull, nested objects or arrays become compact JSON
						// text, and scalars become invariant-culture strings.
						dataRow[property.Name] = value == null ? property.Value.ToString(Formatting.None) : value.Value == null ? (object)DBNull.Value : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
					}
					table.Rows.Add(dataRow);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析应答失败", ex);
			}
			return table;
		}
	}
}
