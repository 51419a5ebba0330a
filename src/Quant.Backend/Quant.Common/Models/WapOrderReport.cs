/*
 * A report on an algorithmic strategy order: fund, strategy and trade numbers, security, side,
 * ordered and matched quantities, matched amount, an integer Status and creation time.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 算法策略（程序化、ETF套利）的下单回报
	/// </summary>
	public class WapOrderReport : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public string BsFlag { get; set; }

		public decimal OrderQuantity { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		public int Status { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
