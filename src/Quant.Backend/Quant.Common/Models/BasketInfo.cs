/*
 * Holds one security of a trade signal: its market, code, side, and the quantity and price to
 * order.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 交易信号中的一只证券
	/// </summary>
	public class BasketInfo : BaseEntity
	{
		public string Market { get; set; }

		public string StockCode { get; set; }

		public string BsFlag { get; set; }

		public decimal OrderQuantity { get; set; }

		public decimal OrderPrice { get; set; }
	}
}
