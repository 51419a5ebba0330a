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

		public string StockCode { get; set; }

		/// <summary>
		/// 价格小数位数
		/// </summary>
		public int PriceDigits { get; set; }
	}
}
