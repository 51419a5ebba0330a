namespace Quant.Common.Models
{
	/// <summary>
	/// 交易信号中的一只证券：只计个数（BasketInfos.Count），字段没有人读
	/// </summary>
	public class BasketInfo : BaseEntity
	{
	}
}
