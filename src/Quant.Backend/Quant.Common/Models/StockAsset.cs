/*
 * Represents one holding row. The quantities and the selection flag notify bindings, while cost,
 * price, market value and profit are plain properties that raise no change event.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 证券持仓（股份查询的一行）
	/// </summary>
	public class StockAsset : NotifyEntity
	{
		private bool _isSelected;
		private decimal _stockQuantity;
		private decimal _availableQuantity;

		public string FundID { get; set; }

		/// <summary>
		/// 市场ID：1 沪市、2 深市
		/// </summary>
		public string MarketID { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		/// <summary>
		/// 股份余额（当日买入的也在内）
		/// </summary>
		public decimal StockQuantity
		{
			// StockQuantity includes today's buys but AvailableQuantity doesn't. Holding 1,000
			// shares and buying 500 today gives 1,500 and 1,000.
			get { return _stockQuantity; }
			set { Set(ref _stockQuantity, value); }
		}

		/// <summary>
		/// 可卖数量（当日买入的次日才可卖）
		/// </summary>
		public decimal AvailableQuantity
		{
			get { return _availableQuantity; }
			set { Set(ref _availableQuantity, value); }
		}

		public decimal CostPrice { get; set; }

		public decimal Price { get; set; }

		public decimal MarketValue { get; set; }

		/// <summary>
		/// 浮动盈亏
		/// </summary>
		public decimal Profit { get; set; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set { Set(ref _isSelected, value); }
		}
	}
}
