namespace Quant.Common.Models
{
	/// <summary>
	/// 程序化交易的执行流水：事件只报有这条消息，消息的字段没有人读
	/// </summary>
	public class ProceduralRecord : BaseEntity
	{
	}
}
