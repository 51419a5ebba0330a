using System.Runtime.InteropServices;

namespace Quant.UnifiedApi
{
	public static partial class GlobalApi
	{
		/// <summary>
		/// 期货持仓
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CThostFtdcInvestorPositionField
		{
			/// <summary>
			/// 合约代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
			public string InstrumentID;

			/// <summary>
			/// 交易所代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
			public string ExchangeID;

			/// <summary>
			/// 投资者代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
			public string InvestorID;

			/// <summary>
			/// 持仓多空方向：2 多头，3 空头
			/// </summary>
			public char PosiDirection;

			/// <summary>
			/// 总持仓
			/// </summary>
			public int Position;

			/// <summary>
			/// 持仓成本
			/// </summary>
			public double PositionCost;

			/// <summary>
			/// 占用的保证金
			/// </summary>
			public double UseMargin;
		}
	}
}
