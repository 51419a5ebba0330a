using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货前置登出应答
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcUserLogoutField
		{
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
