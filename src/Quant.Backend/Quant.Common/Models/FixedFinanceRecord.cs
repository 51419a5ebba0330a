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

		/// <summary>
		/// 买卖方向：B 买、S 卖
		/// </summary>
		public string BsFlag { get; set; }

		/// <summary>
		/// 信用类型（同 StockOrder.CreditType）
		/// </summary>
		public string CreditType { get; set; }

		/// <summary>
		/// 交易类型文字，如"融资买入"
		/// </summary>
		public string MatchTypeText { get; set; }

		/// <summary>
		/// 成交金额；流程暂停等待补单时为该单元待成交的金额
		/// </summary>
		public decimal MatchAmount { get; set; }

		public string Content { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
