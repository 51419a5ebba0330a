/*
 * Records one stock fill: owner keys, order and match numbers, security, side, credit type,
 * prices, quantity, amount, time and matched state.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 股票成交回报
	/// </summary>
	public class StockDeal : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		/// <summary>
		/// 交易号，负数为无法解析或不属于任何交易
		/// </summary>
		public int TradeNo { get; set; }

		public string Ordersno { get; set; }

		/// <summary>
		/// 成交编号
		/// </summary>
		public string MatchNo { get; set; }

		public MatchType MatchType { get; set; }

		/// <summary>
		/// 市场ID：1 沪市、2 深市
		/// </summary>
		public string Market { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public string BsFlag { get; set; }

		public string CreditType { get; set; }

		/// <summary>
		/// The order price and the match price are stored separately because a fill can execute at
		/// a price other than the order's.
		/// </summary>
		public decimal OrderPrice { get; set; }

		public decimal MatchPrice { get; set; }

		public decimal MatchQuantity { get; set; }

		/// <summary>
		/// MatchAmount is stored as reported, not derived from price times quantity.
		/// </summary>
		public decimal MatchAmount { get; set; }

		public DateTime MatchTime { get; set; }

		/// <summary>
		/// 已与委托配对
		/// </summary>
		public bool IsMatched { get; set; }
	}
}
