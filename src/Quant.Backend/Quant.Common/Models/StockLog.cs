/*
 * A strategy log record that ties a customer, fund, strategy number and trade number to its text
 * content, remark, error flag and log date.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 策略日志
	/// </summary>
	public class StockLog : BaseEntity
	{
		public string CustID { get; set; }

		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public bool IsError { get; set; }

		public string Content { get; set; }

		public string Remark { get; set; }

		public DateTime LogDate { get; set; }
	}
}
