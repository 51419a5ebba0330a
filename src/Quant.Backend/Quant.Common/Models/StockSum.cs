namespace Quant.Common.Models
{
	/// <summary>
	/// 一个证券在某价格下的可交易数量
	/// </summary>
	public class StockSum
	{
		public string MarketID { get; set; }

		public string StockCode { get; set; }

		public decimal Price { get; set; }

		/// <summary>
		/// 可卖数量
		/// </summary>
		public decimal Available { get; set; }

		/// <summary>
		/// 可买数量（可用资金）
		/// </summary>
		public decimal AvailableBuy { get; set; }

		/// <summary>
		/// 可融资买入数量，非信用账户或证券不可融资时为0
		/// </summary>
		public decimal FinancingBuy { get; set; }

		/// <summary>
		/// 可融券卖出数量，非信用账户或证券不可融券时为0
		/// </summary>
		public decimal MarginSell { get; set; }
	}
}
