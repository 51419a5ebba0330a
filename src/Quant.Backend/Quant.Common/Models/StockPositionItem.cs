/*
 * One row of a position table. Quantity, CostPrice and SelectedStock are plain properties. Price,
 * MarketValue, Profit and ProfitRate raise change notifications through the base Set. Nothing here
 * derives MarketValue or Profit from Price, so whoever updates Price must also set those values.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 持仓盈亏的一行，价格随行情刷新
	/// </summary>
	public class StockPositionItem : NotifyEntity
	{
		private decimal _price;
		private decimal _marketValue;
		private decimal _profit;
		private decimal _profitRate;

		public StockInfoItem SelectedStock { get; set; }

		public decimal Quantity { get; set; }

		public decimal CostPrice { get; set; }

		public decimal Price
		{
			get { return _price; }
			set { Set(ref _price, value); }
		}

		public decimal MarketValue
		{
			get { return _marketValue; }
			set { Set(ref _marketValue, value); }
		}

		public decimal Profit
		{
			get { return _profit; }
			set { Set(ref _profit, value); }
		}

		public decimal ProfitRate
		{
			get { return _profitRate; }
			set { Set(ref _profitRate, value); }
		}
	}
}
