using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货报单
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcOrderField
		{
			/// <summary>
			/// 投资者代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
			public string InvestorID;

			/// <summary>
			/// 合约代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string InstrumentID;

			/// <summary>
			/// 买卖方向：0 买，1 卖
			/// </summary>
			public char Direction;

			/// <summary>
			/// 组合开平标志：0 开仓，1 平仓
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public string CombOffsetFlag;

			/// <summary>
			/// 价格
			/// </summary>
			public double LimitPrice;

			/// <summary>
			/// 数量
			/// </summary>
			public int VolumeTotalOriginal;

			/// <summary>
			/// 报单编号
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
			public string OrderSysID;

			/// <summary>
			/// 报单状态：0 全部成交，3 未成交还在队列中，5 撤单
			/// </summary>
			public char OrderStatus;

			/// <summary>
			/// 成交数量
			/// </summary>
			public int VolumeTraded;

			/// <summary>
			/// 委托时间
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
			public string InsertTime;

			/// <summary>
			/// 状态信息
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 81)]
			public string StatusMsg;
		}
	}
}
