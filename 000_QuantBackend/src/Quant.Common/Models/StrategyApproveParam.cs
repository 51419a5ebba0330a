namespace Quant.Common.Models
{
	/// <summary>
	/// 策略审批（MessageType 6）：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class StrategyApproveParam : BaseEntity
	{
	}
}
