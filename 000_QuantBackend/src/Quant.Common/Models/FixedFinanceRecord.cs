using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 固收理财（及自动ETF申赎）的执行流水
	/// </summary>
	public class FixedFinanceRecord : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public string ExecuteUnit { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public decimal MatchAmount { get; set; }

		public string Content { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
