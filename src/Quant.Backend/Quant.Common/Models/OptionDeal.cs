/*
 * Records one option fill for a fund account, strategy and trade: order and match numbers, the
 * option, its business code, and price, quantity, amount, time and a matched flag.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 期权成交回报
	/// </summary>
	public class OptionDeal : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		/// <summary>
		/// 交易号，负数为无法解析或不属于任何交易
		/// </summary>
		public int TradeNo { get; set; }

		public string OrderID { get; set; }

		public string MatchNo { get; set; }

		public string OptionCode { get; set; }

		public string OptionName { get; set; }

		public string StockBusiness { get; set; }

		public decimal MatchPrice { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		public DateTime MatchTime { get; set; }

		public bool IsMatched { get; set; }
	}
}
