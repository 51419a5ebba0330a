/*
 * Price helpers built on the snapshot converters. One returns only the latest price. The other
 * resolves a code and market ID through the security dictionary and requests a snapshot with
 * caller-chosen decimal places.
 */
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class MarketManager
	{
		/// <summary>
		/// 证券的最新价（向行情服务器请求快照），取不到时为0
		/// </summary>
		public static decimal GetCurrentPrice(StockInfoItem stock)
		{
			var marketData = GetMarketData(stock, true);
			return marketData != null ? marketData.NDealPrice : decimal.Zero;
		}

		/// <summary>
		/// 按代码和市场ID（1 沪市、2 深市）取行情快照，价格保留 digits 位小数；字典中没有该证券或取不到时为 null
		/// </summary>
		public static MarketRealData GetMarketData(string code, string marketID, int digits, bool isRequest)
		{
			var stock = StockDictionary.GetStockByCode(code, marketID);
			if (stock == null)
			{
				return null;
			}
			// A copy is built so the requested digits replace the dictionary's own PriceDigits
			// without changing the shared dictionary entry.
			return GetMarketData(new StockInfoItem
			{
				Market = stock.Market,
				MarketID = stock.MarketID,
				StockCode = stock.StockCode,
				StockName = stock.StockName,
				StockType = stock.StockType,
				PriceDigits = digits
			}, isRequest);
		}
	}
}
