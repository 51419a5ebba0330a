namespace Quant.Common.Models
{
	/// <summary>
	/// 当日买卖数量（接口 7-2）：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class TodayVolumeMessage : BaseEntity
	{
	}
}
