/*
 * One editable row of a batch order grid. Available, MaxQuantity, OrderQuantity and PriceSource
 * notify through the base Set, so a bound view shows their changes as they are recalculated. The
 * identity fields, such as fund, market, code, name, side and credit type, are plain properties
 * and raise no notification.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 批量下单的一行：证券、方向、信用类型、数量和价格
	/// </summary>
	public class StrategyStockParameter : NotifyEntity
	{
		private decimal _available;
		private decimal _maxQuantity;
		private decimal _orderQuantity;
		private PriceModel _priceSource;

		public int RowNo { get; set; }

		public string FundID { get; set; }

		/// <summary>
		/// 市场ID：1 沪市、2 深市
		/// </summary>
		public string MarketID { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		/// <summary>
		/// SelectedStock is stored separately from MarketID, StockCode and StockName, and setting
		/// one of them does not update the others.
		/// </summary>
		public StockInfoItem SelectedStock { get; set; }

		/// <summary>
		/// 可用数量
		/// </summary>
		public decimal Available
		{
			get { return _available; }
			set { Set(ref _available, value); }
		}

		/// <summary>
		/// Nothing in this class keeps OrderQuantity within MaxQuantity or Available; callers have
		/// to enforce that limit.
		/// </summary>
		public decimal MaxQuantity
		{
			get { return _maxQuantity; }
			set { Set(ref _maxQuantity, value); }
		}

		public decimal OrderQuantity
		{
			get { return _orderQuantity; }
			set { Set(ref _orderQuantity, value); }
		}

		/// <summary>
		/// 账户的信用标志（AccountInfo.CreditFlag）
		/// </summary>
		public string TradeType { get; set; }

		public string BsFlag { get; set; }

		public string CreditType { get; set; }

		/// <summary>
		/// 交易类型文字，如"卖出"
		/// </summary>
		public string TradeSideText { get; set; }

		public PriceModel PriceSource
		{
			get { return _priceSource; }
			set { Set(ref _priceSource, value); }
		}
	}
}
