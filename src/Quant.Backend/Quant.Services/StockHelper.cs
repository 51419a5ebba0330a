/*
 * Pure conversions for showing and pricing trades. Buy/sell and credit flags or option business
 * codes become display text, prices and amounts are rounded, and a chosen level picks a price from
 * a market snapshot. Now wraps local DateTime.Now and is the time used when a message carries no
 * timestamp.
 */
using System;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StockHelper
	{
		public static DateTime Now
		{
			get { return DateTime.Now; }
		}

		/// <summary>
		/// 交易类型文字：bsFlag 为 B、S，creditType 为 0 普通、1 融资（融资买入、卖券还款）、2 融券（融券卖出、买券还券）；bsFlag 不是 B、S 时为 defaultText
		/// </summary>
		public static string GetTradeType(string bsFlag, string defaultText, string creditType)
		{
			// bsFlag is compared case-insensitively and creditType exactly. Any creditType other
			// than "1" or "2", including null, gives the plain buy or sell text.
			bool isBuy = string.Equals(bsFlag, "B", StringComparison.OrdinalIgnoreCase);
			if (!isBuy && !string.Equals(bsFlag, "S", StringComparison.OrdinalIgnoreCase))
			{
				return defaultText;
			}
			switch (creditType)
			{
				case "1":
					return isBuy ? "融资买入" : "卖券还款";
				case "2":
					return isBuy ? "买券还券" : "融券卖出";
				default:
					return isBuy ? "买入" : "卖出";
			}
		}

		/// <summary>
		/// 期权交易类型文字；备兑业务把 coveredText 设为"备兑"，撤单在后面加"撤单"
		/// </summary>
		public static string GetOptionTradeType(string business, bool isWithdraw, ref string coveredText)
		{
			string text;
			switch (business)
			{
				case "OPB":
					text = "买入开仓";
					break;
				case "OPS":
					text = "卖出开仓";
					break;
				case "OCB":
					text = "买入平仓";
					break;
				case "OCS":
					text = "卖出平仓";
					break;
				case "CVO":
					// coveredText is written only for the two covered codes. For every other code
					// it keeps the caller's value, so the caller must seed it.
					coveredText = "备兑";
					text = "卖出开仓";
					break;
				case "CVC":
					coveredText = "备兑";
					text = "买入平仓";
					break;
				case "OEX":
					text = "行权";
					break;
				default:
					// An unknown code is shown as the raw code, and null as an empty string.
					text = business == null ? string.Empty : business;
					break;
			}
			return isWithdraw ? text + "撤单" : text;
		}

		/// <summary>
		/// 价格保留 digits 位小数（四舍五入）
		/// </summary>
		public static decimal GetPrice(decimal price, int digits)
		{
			// AwayFromZero rounds 1.2345 to three places as 1.235, where the default banker's
			// rounding would give 1.234.
			return Math.Round(price, digits, MidpointRounding.AwayFromZero);
		}
	
		/// <summary>
		/// 按价格档位取价：0 最新价，1-10 买一至买十，11-20 卖一至卖十
		/// </summary>
		public static decimal GetStockPrice(MarketRealData marketData, int level)
		{
			if (marketData == null)
			{
				return decimal.Zero;
			}
			if (level == 0)
			{
				return marketData.NDealPrice;
			}
			// Levels up to 10 read the buy side. (level - 1) % 10 maps 15 to SellList index 4 and
			// 10 to BuyList index 9, and a level deeper than the list returns zero.
			var list = level <= 10 ? marketData.BuyList : marketData.SellList;
			var index = (level - 1) % 10;
			return index < list.Count ? list[index].Price : decimal.Zero;
		}

		/// <summary>
		/// 价差条件：condition 为 >、>=、<、<=、=
		/// </summary>
		public static bool PriceDiff(decimal price, decimal conditionPrice, string condition)
		{
			switch (condition)
			{
				case ">":
					return price > conditionPrice;
				case ">=":
					return price >= conditionPrice;
				case "<":
					return price < conditionPrice;
				case "<=":
					return price <= conditionPrice;
				// Any other condition, including null and "=", falls back to equality.
				default:
					return price == conditionPrice;
			}
		}

		/// <summary>
		/// 金额保留2位小数（四舍五入）
		/// </summary>
		public static decimal GetAmount(decimal amount)
		{
			return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
		}
	}
}
