namespace Quant.Common.Models
{
	/// <summary>
	/// 算法策略的动态进度：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class DynamicReport : BaseEntity
	{
	}
}
