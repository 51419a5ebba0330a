/*
 * Holds the security list loaded from the market server's code tables and answers lookups by code,
 * market, name and search text. Load builds a new list and swaps it in with a single assignment,
 * so lookups see either the old list or the complete new one. Each entry's type and price digits
 * are derived from its market and code prefix during the load.
 */
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Models;
using Quant.Core;
using Quant.UnifiedApi;

namespace Quant.Services
{
	/// <summary>
	/// 证券字典，由行情服务器的代码表加载
	/// </summary>
	public static class StockDictionary
	{
		/// <summary>
		/// Replaced as a whole by Load; it is never modified in place.
		/// </summary>
		private static List<StockInfoItem> _stocks = new List<StockInfoItem>();

		/// <summary>
		/// 代码表所在的市场
		/// </summary>
		private static readonly string[] _markets = { "SH", "SZ", "CFFEX", "CZCE", "DCE", "SHFE", "SHOP", "HK", "SZOP" };

		/// <summary>
		/// 从行情服务器逐个市场读取代码表
		/// </summary>
		public static void Load()
		{
			var stocks = new List<StockInfoItem>();
			foreach (var market in _markets)
			{
				var pos = new SipMarketApi.tPOSMAP();
				var code = new SipMarketApi.Security_Code();
				// The First/Next pair walks the table with pos as the cursor and reuses code as
				// the output for each entry; false ends that market.
				for (var ok = GlobalCache.MdApi.GetCodeTableFirst(market, ref pos, ref code); ok; ok = GlobalCache.MdApi.GetCodeTableNext(market, ref pos, ref code))
				{
					var type = GetStockType(market, code.sCode);
					// MarketID comes from MarketManager's table, which lists the same nine market
					// codes, so every loaded entry gets a non-empty MarketID.
					stocks.Add(new StockInfoItem
					{
						Market = market,
						MarketID = MarketManager.GetMarketID(market),
						StockCode = code.sCode,
						StockName = code.sName,
						StockType = type,
						PriceDigits = GetPriceDigits(market, code.sCode, type)
					});
				}
			}
			_stocks = stocks;
			LogHelper.Info(string.Format("加载代码表{0}条", stocks.Count));
		}

		/// <summary>
		/// 按"市场.代码"（如SH.600000）或合约代码取证券
		/// </summary>
		public static StockInfoItem GetStockItem(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return null;
			}
			var index = code.IndexOf('.');
			if (index < 0)
			{
				// Without a dot, the first match in any market wins, in load order.
				return _stocks.FirstOrDefault(p => p.StockCode == code);
			}
			var market = code.Substring(0, index);
			var stockCode = code.Substring(index + 1);
			return _stocks.FirstOrDefault(p => p.Market == market && p.StockCode == stockCode);
		}

		/// <summary>
		/// 按代码和市场ID取证券，市场ID为空时取第一个代码相同的
		/// </summary>
		public static StockInfoItem GetStockByCode(string code, string marketID)
		{
			return _stocks.FirstOrDefault(p => p.StockCode == code && (string.IsNullOrEmpty(marketID) || p.MarketID == marketID));
		}

		/// <summary>
		/// 输入提示：代码以text开头的在前，其次名称含text的，最多count个
		/// </summary>
		public static List<StockInfoItem> Search(string text, int count)
		{
			// Code matches are excluded from the second part, so a security that matches both ways
			// is listed once.
			return _stocks.Where(p => p.StockCode.StartsWith(text)).Concat(_stocks.Where(p => !p.StockCode.StartsWith(text) && p.StockName.Contains(text))).Take(count).ToList();
		}

		public static StockInfoItem GetStockByName(string name)
		{
			return _stocks.FirstOrDefault(p => p.StockName == name);
		}

		private static StockType GetStockType(string market, string code)
		{
			switch (market)
			{
				case "SH":
					// Only SH codes starting with 000 and SZ codes starting with 399 count as
					// indexes; any market not listed here falls to futures.
					return code.StartsWith("000") ? StockType.指数 : StockType.沪市;
				case "SZ":
					return code.StartsWith("399") ? StockType.指数 : StockType.深市;
				case "SHOP":
				case "SZOP":
					return StockType.期权;
				case "HK":
					return StockType.港股;
				default:
					return StockType.期货;
			}
		}

		/// <summary>
		/// 基金、债券和回购报价到厘（3位），期权4位，其余2位
		/// </summary>
		private static int GetPriceDigits(string market, string code, StockType type)
		{
			if (type == StockType.期权)
			{
				return 4;
			}
			// Example: an SH code beginning with 5 gets 3 digits, while an SZ code beginning with
			// 0 gets 2; HK is always 3.
			if (market == "HK" || (market == "SH" && (code.StartsWith("5") || code.StartsWith("1") || code.StartsWith("2"))) || (market == "SZ" && code.StartsWith("1")))
			{
				return 3;
			}
			return 2;
		}
	}
}
