using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	/// <summary>
	/// 期货应答的结构（行情推送 市场0 服务3）
	/// </summary>
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货应答消息头（行情推送 市场0 服务3），其后紧跟记录
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcMessageHead
		{
			// 记录类型（MessageType）
			public const int RspInfo = 0;
			public const int RspUserLogin = 1;
			public const int UserLogout = 2;
			public const int TradingAccount = 3;
			public const int InvestorPosition = 4;
			public const int Order = 5;
			public const int ArbitrageOrder = 6;

			/// <summary>
			/// 请求时的目标ID
			/// </summary>
			public int TargetID;

			/// <summary>
			/// 记录类型，见上面的常量；RspInfo 为错误
			/// </summary>
			public int MessageType;

			/// <summary>
			/// 是否最后一条记录（非0为是）
			/// </summary>
			public int IsLast;
		}
	}
}
