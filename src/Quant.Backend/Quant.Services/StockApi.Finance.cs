/*
 * Wrappers for account-setting and financing-flow gateway functions. Each one formats its
 * arguments into the key:value,key:value parameter string, sends it through DoTrade, and returns
 * the DataResult unchanged.
 */
using System.Globalization;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StockApi
	{
		/// <summary>
		/// 保存个性化设置（功能号830910）；value 不能含逗号、冒号，如以十六进制串保存
		/// </summary>
		public static DataResult SaveCustomSetting(string fundID, string key, string value)
		{
			// The key is inserted verbatim, so it carries the same comma and colon restriction as
			// value.
			return DoTrade("830910", string.Format("fundid:{0},key:{1},value:{2}", fundID, key, value));
		}

		/// <summary>
		/// 删除个性化设置（功能号830912）
		/// </summary>
		public static DataResult DeleteCustomSetting(string fundID, string key)
		{
			return DoTrade("830912", string.Format("fundid:{0},key:{1}", fundID, key));
		}

		/// <summary>
		/// 终止融易点流程（功能号830922）；operateType 为操作来源，'f' 为客户端
		/// </summary>
		public static DataResult StopFinanceTrade(string fundID, int strategyNo, int id, string creditFlag, char operateType)
		{
			// operateType is a char, so it is written as a single character, e.g. 'f' gives
			// operatetype:f.
			return DoTrade("830922", string.Format("fundid:{0},strategyno:{1},id:{2},creditflag:{3},operatetype:{4}", fundID, strategyNo, id, creditFlag, operateType));
		}

		/// <summary>
		/// 补单成交后恢复暂停的融易点流程（功能号830923）：tradeNo 为暂停单元的交易号，restoreType 1 为补单恢复，step 0 为暂停的那一步；
		/// orderAmount 应补金额，matchQuantity、matchAmount 补单成交的数量、金额，cancelQuantity、cancelAmount 撤单的数量、金额，
		/// waitSeconds 恢复后等待成交的秒数，retryCount、retryInterval 重试次数与间隔（0 为不重试）
		/// </summary>
		public static DataResult RestoreFinanceTrade(string fundID, int strategyNo, int tradeNo, int restoreType, int id, int step, string creditFlag,
			decimal orderAmount, decimal matchQuantity, decimal matchAmount, decimal cancelQuantity, decimal cancelAmount, int waitSeconds,
			int retryCount, int retryInterval, char operateType)
		{
			// The invariant culture keeps '.' as the decimal point, since a culture using ','
			// would split a value into extra parameters; 1234.5 is sent as orderamt:1234.5.
			return DoTrade("830923", string.Format(CultureInfo.InvariantCulture,
				"fundid:{0},strategyno:{1},tradeno:{2},restoretype:{3},id:{4},step:{5},creditflag:{6},orderamt:{7},matchqty:{8},matchamt:{9},cancelqty:{10},cancelamt:{11},waitseconds:{12},retrycount:{13},retryinterval:{14},operatetype:{15}",
				fundID, strategyNo, tradeNo, restoreType, id, step, creditFlag, orderAmount, matchQuantity, matchAmount, cancelQuantity, cancelAmount, waitSeconds,
				retryCount, retryInterval, operateType));
		}
	}
}
