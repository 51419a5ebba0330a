using System.Runtime.InteropServices;

namespace Quant.UnifiedApi.GlobalApi
{
	/// <summary>
	/// 期货应答消息头（行情推送 市场0 服务3），其后紧跟记录
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
	public struct CThostFtdcMessageHead
	{
		/// <summary>
		/// 请求时的目标ID
		/// </summary>
		public int TargetID;

		/// <summary>
		/// 记录类型
		/// </summary>
		public int MessageType;

		/// <summary>
		/// 是否最后一条记录
		/// </summary>
		public int IsLast;
	}
}
