using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货应答的错误（ErrorID 为0时表示查询没有记录）
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcRspInfoField
		{
			/// <summary>
			/// 错误代码
			/// </summary>
			public int ErrorID;

			/// <summary>
			/// 错误信息
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
			public string ErrorMsg;
		}
	}
}
