namespace Quant.Common.Models
{
	/// <summary>
	/// 算法策略（程序化、ETF套利）的下单回报：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class WapOrderReport : BaseEntity
	{
	}
}
