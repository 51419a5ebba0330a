namespace Quant.Common.Models
{
	/// <summary>
	/// ETF套利行情：溢价、折价：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class ETFMarketItem : BaseEntity
	{
	}
}
