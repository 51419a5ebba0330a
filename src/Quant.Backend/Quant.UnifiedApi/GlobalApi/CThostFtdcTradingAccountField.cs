using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货资金账户
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcTradingAccountField
		{
			/// <summary>
			/// 经纪公司代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
			public string BrokerID;

			/// <summary>
			/// 投资者账号
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
			public string AccountID;

			/// <summary>
			/// 上次结算准备金
			/// </summary>
			public double PreBalance;

			/// <summary>
			/// 动态权益
			/// </summary>
			public double Balance;

			/// <summary>
			/// 可用资金
			/// </summary>
			public double Available;

			/// <summary>
			/// 当前保证金总额
			/// </summary>
			public double CurrMargin;

			/// <summary>
			/// 冻结的保证金
			/// </summary>
			public double FrozenMargin;

			/// <summary>
			/// 平仓盈亏
			/// </summary>
			public double CloseProfit;
		}
	}
}
