/*
 * Holds one order row's price state. Price and PriceIndex notify bindings, while MarketData and
 * IsStop are plain properties that raise nothing.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 一行委托的价格：所选档位、行情和停牌标记
	/// </summary>
	public class PriceModel : NotifyEntity
	{
		private decimal _price;
		private int _priceIndex;

		public decimal Price
		{
			get { return _price; }
			set { Set(ref _price, value); }
		}

		/// <summary>
		/// 价格档位，见 StockHelper.GetValidPrice
		/// </summary>
		public int PriceIndex
		{
			get { return _priceIndex; }
			set { Set(ref _priceIndex, value); }
		}

		public MarketRealData MarketData { get; set; }

		/// <summary>
		/// 停牌，不下单
		/// </summary>
		public bool IsStop { get; set; }
	}
}
