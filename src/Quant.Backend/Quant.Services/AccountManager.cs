/*
 * Manages gateway connections for one logged-in fund account. Login encodes the password, logs in
 * through StockApi, and keeps the encoded password and the account details. GetConnection hands
 * out at most three pooled connections under a monitor lock and waits for ReleaseConnection to
 * pulse when all of them are busy. It then calls Connect outside the lock, which opens a gateway
 * handle and logs the fund in when needed. Each successful GetConnection must be paired with
 * ReleaseConnection, or the slot stays busy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Quant.Common;
using Quant.Common.Models;
using Quant.Core;
using Quant.UnifiedApi;

namespace Quant.Services
{
	/// <summary>
	/// 交易网关的一个连接；Handle 为 IntPtr.Zero 时下次取用重新连接
	/// </summary>
	public class ConnectionObject
	{
		public IntPtr Handle { get; set; }

		/// <summary>
		/// 连接上已登录的资金账号
		/// </summary>
		internal string FundID { get; set; }

		internal bool IsBusy { get; set; }
	}

	public static partial class AccountManager
	{
		private const int PoolSize = 3;

		private static readonly List<ConnectionObject> _connections = new List<ConnectionObject>();

		/// <summary>
		/// Encoded password from the last successful Login; until then it is null, and
		/// GetConnection and Connect treat that as no account being logged in.
		/// </summary>
		private static string _password;

		/// <summary>
		/// 当前登录的资金账号，登录后设置
		/// </summary>
		public static AccountInfo Account { get; set; } = new AccountInfo();

		/// <summary>
		/// 资金账号登录（功能号100001），成功后设置 Account，之后连接池的连接都以该账号登录
		/// </summary>
		public static DataResult Login(string fundID, string password, int timeout = 10)
		{
			StringBuilder encoded = new StringBuilder(100);
			TradeService.EncodePassword(encoded, encoded.Capacity, password);
			DataResult result = StockApi.DoTrade("100001", string.Format("fundid:{0},password:{1}", fundID, encoded), "", timeout, false);
			if (result.IsSuccess)
			{
				var row = StockApi.GetDataTableFromResult(result.Result).Rows[0];
				_password = encoded.ToString();
				// Replacing Account changes the fundID that GetConnection reads, so pooled
				// connections logged in to another fund log in again on next use.
				Account = new AccountInfo { FundID = fundID, OrgID = row["orgid"].ToString(), CreditFlag = row["type"].ToString() == "credit" ? "1" : "0" };
			}
			return result;
		}

		/// <summary>
		/// 取一个空闲连接，timeout 秒内没有时返回 null；needAccount 为 true 时须资金账号已登录
		/// </summary>
		public static ConnectionObject GetConnection(int timeout, bool needAccount)
		{
			string fundID = Account.FundID;
			if (needAccount && (string.IsNullOrEmpty(fundID) || _password == null))
			{
				return null;
			}
			ConnectionObject connection = null;
			Stopwatch watch = Stopwatch.StartNew();
			lock (_connections)
			{
				while (connection == null)
				{
					connection = _connections.FirstOrDefault(p => !p.IsBusy);
					if (connection == null && _connections.Count < PoolSize)
					{
						connection = new ConnectionObject();
						_connections.Add(connection);
					}
					if (connection == null)
					{
						// The remaining wait is the timeout minus the time already spent; for
						// example, timeout 10 after 4300 ms gives 5700 ms. A pulse wakes every
						// waiter, and those that lose the race loop and wait again with less time.
						int wait = timeout * 1000 - (int)watch.ElapsedMilliseconds;
						if (wait <= 0 || !Monitor.Wait(_connections, wait))
						{
							return null;
						}
					}
				}
				connection.IsBusy = true;
			}
			if (Connect(connection, fundID))
			{
				return connection;
			}
			// A connection that failed goes back to the pool; if only the login failed, its Handle
			// may still be set and is reused next time.
			ReleaseConnection(connection);
			return null;
		}

		public static void ReleaseConnection(ConnectionObject connection)
		{
			if (connection == null)
			{
				return;
			}
			lock (_connections)
			{
				connection.IsBusy = false;
				Monitor.PulseAll(_connections);
			}
		}

		/// <summary>
		/// 断开的连接重连设置中的交易网关，并以已登录的资金账号登录
		/// </summary>
		private static bool Connect(ConnectionObject connection, string fundID)
		{
			StringBuilder error = new StringBuilder(256);
			if (connection.Handle == IntPtr.Zero)
			{
				connection.FundID = null;
				foreach (ServerInfo server in ProfileSetting.TradeServers)
				{
					IntPtr handle = IntPtr.Zero;
					if (TradeService.ConnectServer(ref handle, error, error.Capacity, server.Host, server.Port, ProfileSetting.TradeUser, ProfileSetting.TradePassword) == 0)
					{
						connection.Handle = handle;
						break;
					}
					LogHelper.Error(string.Format("连接交易网关{0}:{1}失败：{2}", server.Host, server.Port, error));
				}
				if (connection.Handle == IntPtr.Zero)
				{
					return false;
				}
			}
			// With no logged-in account, or when this connection is already logged in to the same
			// fund, the gateway connection alone is enough.
			if (string.IsNullOrEmpty(fundID) || _password == null || connection.FundID == fundID)
			{
				return true;
			}
			StringBuilder text = new StringBuilder(2000);
			int rc = TradeService.DoTrade(connection.Handle, "100001", string.Format("fundid:{0},password:{1}", fundID, _password), text, text.Capacity);
			if (rc != 0)
			{
				LogHelper.Error(string.Format("资金账号{0}登录失败：{1}", fundID, text));
				if (rc == -2)
				{
					// A result of -2 clears the handle so the next GetConnection reconnects before
					// logging in; other failures keep the handle.
					connection.Handle = IntPtr.Zero;
				}
				return false;
			}
			connection.FundID = fundID;
			return true;
		}
	}
}
