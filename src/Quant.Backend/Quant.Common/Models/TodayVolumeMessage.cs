/*
 * Carries one fund's bought and sold quantities for a single security, identified by market and
 * stock code.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 当日买卖数量（接口 7-2）
	/// </summary>
	public class TodayVolumeMessage : BaseEntity
	{
		public string FundID { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public decimal BuyQuantity { get; set; }

		public decimal SellQuantity { get; set; }
	}
}
