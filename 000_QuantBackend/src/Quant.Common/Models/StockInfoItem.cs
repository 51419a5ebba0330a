namespace Quant.Common.Models
{
	/// <summary>
	/// 证券信息
	/// </summary>
	public class StockInfoItem
	{
		/// <summary>
		/// 市场：SH、SZ、CFFEX...
		/// </summary>
		public string Market { get; set; }

		/// <summary>
		/// 市场ID：1 SH、2 SZ、3 CFFEX...
		/// </summary>
		public string MarketID { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public StockType StockType { get; set; }

		/// <summary>
		/// 价格小数位数
		/// </summary>
		public int PriceDigits { get; set; }
	}
}
