/*
 * Reports an algorithm strategy's progress for one fund account, strategy and trade: status,
 * progress, matched quantity and amount, and a text.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 算法策略的动态进度
	/// </summary>
	public class DynamicReport : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public int Status { get; set; }

		public decimal Progress { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		public string Content { get; set; }

		public DateTime UpdatedOn { get; set; }
	}
}
