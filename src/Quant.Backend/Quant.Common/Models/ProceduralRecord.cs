/*
 * Holds one log line of a programmatic trade, keyed by fund account, strategy and trade, with its
 * creation time.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 程序化交易的执行流水
	/// </summary>
	public class ProceduralRecord : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public string Content { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
