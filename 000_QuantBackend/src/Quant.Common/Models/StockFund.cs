namespace Quant.Common.Models
{
	/// <summary>
	/// 资金账号的资金
	/// </summary>
	public class StockFund
	{
		/// <summary>
		/// 证券市值
		/// </summary>
		public decimal StockValue { get; set; }
	}
}
