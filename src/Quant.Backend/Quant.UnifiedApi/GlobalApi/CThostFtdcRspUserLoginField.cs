using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货前置登录应答
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcRspUserLoginField
		{
			/// <summary>
			/// 交易日
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
			public string TradingDay;

			/// <summary>
			/// 登录时间
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
			public string LoginTime;

			/// <summary>
			/// 经纪公司代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
			public string BrokerID;

			/// <summary>
			/// 用户代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string UserID;
		}
	}
}
