/*
 * Data classes for futures orders, trades, positions, position details and instruments.
 * TradeAdapter fills them from CTP records, turning CTP's double prices and amounts into decimal.
 * Direction always uses Buy and Sell, while position direction maps long to Buy and anything else
 * to Sell.
 */
using Quant.Common.Models;

namespace Quant.CTPTradeAdapter.Model
{
	/// <summary>
	/// 期货报单
	/// </summary>
	public class OrderInfo : BaseEntity
	{
		public string InstrumentID { get; set; }

		public string ExchangeID { get; set; }

		/// <summary>
		/// 报单编号，交易所受理后才有
		/// </summary>
		public string OrderSysID { get; set; }

		public string OrderLocalID { get; set; }

		/// <summary>
		/// TradeAdapter.InsertOrder sets this to a counter value followed by the caller's suffix,
		/// and OrderReturned matches the order's first return on it.
		/// </summary>
		public string OrderRef { get; set; }

		/// <summary>
		/// Same fact as DirectionText, kept as an enum for comparisons.
		/// </summary>
		public DirectionType Direction { get; set; }

		/// <summary>
		/// 买、卖
		/// </summary>
		public string DirectionText { get; set; }

		/// <summary>
		/// 开仓、平仓
		/// </summary>
		public string CombOffsetFlag { get; set; }

		public decimal OrderPrice { get; set; }

		public int OrderQuantity { get; set; }

		/// <summary>
		/// Taken from the traded volume in the CTP order record.
		/// </summary>
		public int TradedQuantity { get; set; }

		/// <summary>
		/// 未成交、全部成交、已撤单
		/// </summary>
		public string OrderStatus { get; set; }
	}

	/// <summary>
	/// 期货成交
	/// </summary>
	public class TradeInfo : BaseEntity
	{
		public string InstrumentID { get; set; }

		public string ExchangeID { get; set; }

		public string OrderSysID { get; set; }

		public string TradeID { get; set; }

		public DirectionType Direction { get; set; }

		public OpenCloseFlag OpenCloseFlag { get; set; }

		public decimal TradePrice { get; set; }

		public int TradeQuantity { get; set; }
	}

	/// <summary>
	/// 期货持仓（按合约和多空方向合计），Direction 为 Buy 即多头
	/// </summary>
	public class PositionInfo : BaseEntity
	{
		public string InstrumentID { get; set; }

		public DirectionType Direction { get; set; }

		public int Position { get; set; }

		public decimal OpenCost { get; set; }

		public decimal UseMargin { get; set; }
	}

	/// <summary>
	/// 期货持仓明细（每笔开仓成交剩下的部分）
	/// </summary>
	public class PositionDetailInfo : BaseEntity
	{
		public string InstrumentID { get; set; }

		public string TradeID { get; set; }

		public DirectionType Direction { get; set; }

		/// <summary>
		/// Copied from the CTP record as text, unparsed.
		/// </summary>
		public string OpenDate { get; set; }

		public decimal OpenPrice { get; set; }

		public int Volume { get; set; }

		public decimal Margin { get; set; }
	}

	/// <summary>
	/// 期货合约
	/// </summary>
	public class InstrumentInfo : BaseEntity
	{
		public string InstrumentID { get; set; }

		public string InstrumentName { get; set; }

		public string ExchangeID { get; set; }

		/// <summary>
		/// 合约乘数
		/// </summary>
		public int VolumeMultiple { get; set; }

		public decimal PriceTick { get; set; }
	}
}
