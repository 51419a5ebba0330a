/*
 * Dropdown sources and quantity or amount conversions that need no account state. _levelNames
 * supplies the level labels for both price-level dropdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StockHelper
	{
		private static readonly string[] _levelNames = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };

		/// <summary>
		/// 金额折成万元
		/// </summary>
		public static decimal GetTenThousandAmount(decimal amount)
		{
			return amount / 10000m;
		}

		/// <summary>
		/// 标的下拉列表：取值为"市场.代码"（如 SH.510900），文字为"代码 名称"
		/// </summary>
		public static ComboBoxModel GetStockSource(List<StockInfoItem> stocks)
		{
			return new ComboBoxModel(stocks.Select(p => new ComboBoxItemModel { Value = p.Market + "." + p.StockCode, Text = p.StockCode + " " + p.StockName }));
		}

		/// <summary>
		/// 价格档位下拉列表（取值同 GetStockPrice 的档位）：0 最新价，1 至 count 买一至买count，11 至 10+count 卖一至卖count
		/// </summary>
		public static ComboBoxModel GetPriceLevelSource(int count)
		{
			// Clamped to 0..10 so every _levelNames lookup stays in range. A count of 0 leaves
			// only the last-price item.
			count = Math.Min(Math.Max(count, 0), 10);
			var items = new List<ComboBoxItemModel> { new ComboBoxItemModel { Value = "0", Text = "最新价" } };
			items.AddRange(Enumerable.Range(1, count).Select(i => new ComboBoxItemModel { Value = i.ToString(), Text = "买" + _levelNames[i - 1] }));
			// Sell values start at 11, so sell three is 13, which GetStockPrice maps to SellList
			// index 2.
			items.AddRange(Enumerable.Range(1, count).Select(i => new ComboBoxItemModel { Value = (10 + i).ToString(), Text = "卖" + _levelNames[i - 1] }));
			return new ComboBoxModel(items);
		}

		/// <summary>
		/// 数量向上取整到整手（lot 股一手），如 250 股按100股一手为300股
		/// </summary>
		public static decimal GetCeilQuantity(decimal quantity, int lot = 100)
		{
			// A lot of zero or less returns the quantity unchanged instead of treating the lot as
			// 1. Example: 250 with lot 100 gives Ceiling(2.5) × 100 = 300.
			return lot > 0 ? Math.Ceiling(quantity / lot) * lot : quantity;
		}
	}
}
