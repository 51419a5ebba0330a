using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期现套利委托应答
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcArbitrageOrderField
		{
			/// <summary>
			/// 策略号
			/// </summary>
			public int StrategyNo;

			/// <summary>
			/// 子策略号
			/// </summary>
			public int SubStrategyNo;

			/// <summary>
			/// 策略交易号
			/// </summary>
			public int StTradeNo;

			/// <summary>
			/// 策略参数号
			/// </summary>
			public int StParamID;

			/// <summary>
			/// 资金账号
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
			public string FundID;

			/// <summary>
			/// 现货指数
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string SpotIndex;

			/// <summary>
			/// 期货合约
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string FuturesContract;

			/// <summary>
			/// 状态信息
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
			public string StatusMsg;
		}
	}
}
