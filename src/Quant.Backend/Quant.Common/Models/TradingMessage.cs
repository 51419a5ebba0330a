/*
 * A plain record of a trading message: fund ID, text content and creation time.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 交易消息（接口 7-1）
	/// </summary>
	public class TradingMessage : BaseEntity
	{
		public string FundID { get; set; }

		public string Content { get; set; }

		public DateTime CreatedOn { get; set; }
	}
}
