/*
 * Carries an ETF's price beside its Iopv, with premium and discount rates, for one strategy,
 * stamped with an update time.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// ETF套利行情：溢价、折价
	/// </summary>
	public class ETFMarketItem : BaseEntity
	{
		public int StrategyNo { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public decimal Price { get; set; }

		public decimal Iopv { get; set; }

		public decimal PremiumRate { get; set; }

		public decimal DiscountRate { get; set; }

		public DateTime UpdatedOn { get; set; }
	}
}
