/*
 * Payload for a strategy approval request: the fund, strategy and trade numbers, and free-text
 * content.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 策略审批（MessageType 6）
	/// </summary>
	public class StrategyApproveParam : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public string Content { get; set; }
	}
}
