/*
 * Looks up snapshots for a batch of securities and checks for reverse repurchase by code prefix.
 * The batch call requests each security's snapshot from the server in turn and drops any that come
 * back null.
 */
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class MarketManager
	{
		/// <summary>
		/// 一批证券的行情快照（向服务器请求），取不到的不在结果中
		/// </summary>
		public static List<MarketRealData> GetMarketData(List<StockInfoItem> stocks)
		{
			return stocks.Select(p => GetMarketData(p, true)).Where(p => p != null).ToList();
		}

		/// <summary>
		/// 逆回购：沪市204、深市1318开头
		/// </summary>
		public static bool IsReverseRepurchase(string code, string market)
		{
			return code != null && (market == "SH" && code.StartsWith("204") || market == "SZ" && code.StartsWith("1318"));
		}
	}
}
