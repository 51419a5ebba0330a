/*
 * Builds order-entry dropdowns, turns a market snapshot and chosen level into a price, and merges
 * push reports into bound order, cancel and deal lists. AddOrderRows and AddDealRows run their
 * work through OnUIThread on UIContext. UpdateOrder patches a row that already matches the report.
 * Otherwise AddRow inserts the item at the top under the paging rules. The same StockOrder object
 * can be inserted into both the order list and the cancel list, so a change made through one list
 * shows in the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StockHelper
	{
		/// <summary>
		/// 界面线程：绑定到界面的列表在它上面增删（界面程序启动时设为它的 SynchronizationContext）；为空时在调用线程上改
		/// </summary>
		public static SynchronizationContext UIContext { get; set; }

		/// <summary>
		/// 交易类型文字，见 GetTradeType(bsFlag, defaultText, creditType)
		/// </summary>
		public static string GetTradeType(string bsFlag, string creditType)
		{
			return GetTradeType(bsFlag, string.Empty, creditType);
		}

		/// <summary>
		/// 委托价格档位：-5 至 -1 卖五至卖一，0 最新价，1 至 5 买一至买五
		/// </summary>
		public static ComboBoxModel GetPriceSource()
		{
			// Items run from sell five down to sell one, then the last price, then buy one to buy
			// five. For example, i = 3 gives the value "-3" with the third level name. Only the
			// first five entries of _levelNames are used.
			var items = Enumerable.Range(1, 5).Reverse().Select(i => new ComboBoxItemModel { Value = (-i).ToString(), Text = "卖" + _levelNames[i - 1] })
				.Concat(new[] { new ComboBoxItemModel { Value = "0", Text = "最新价" } })
				.Concat(Enumerable.Range(1, 5).Select(i => new ComboBoxItemModel { Value = i.ToString(), Text = "买" + _levelNames[i - 1] }));
			return new ComboBoxModel(items);
		}

		/// <summary>
		/// 下单比例：取值 n 为可用数量的 1/n，1 为全部
		/// </summary>
		public static ComboBoxModel GetRatioOrderSource()
		{
			// Range(2, 4) yields 2, 3, 4 and 5, so the values run from 1 to 5 and the texts from
			// all down to 1/5.
			return new ComboBoxModel(new[] { new ComboBoxItemModel { Value = "1", Text = "全部" } }
				.Concat(Enumerable.Range(2, 4).Select(i => new ComboBoxItemModel { Value = i.ToString(), Text = "1/" + i })));
		}

		/// <summary>
		/// 档位（见 GetPriceSource）的价格；该档没有挂单时取最新价，再没有取昨收；结果限在跌停价和涨停价之间（有涨跌停价时）。没有行情时为0
		/// </summary>
		public static decimal GetValidPrice(MarketRealData marketData, int index)
		{
			if (marketData == null)
			{
				return decimal.Zero;
			}
			// A positive index reads the buy side and a negative one the sell side. Index 0
			// ignores the list and takes NDealPrice.
			var list = index > 0 ? marketData.BuyList : marketData.SellList;
			var level = Math.Abs(index);
			// A level deeper than the list holds yields zero and drops into the fallback below.
			// For example, index -3 with only two sell entries.
			decimal price = index == 0 ? marketData.NDealPrice : level <= list.Count ? list[level - 1].Price : decimal.Zero;
			if (price == decimal.Zero)
			{
				price = marketData.NDealPrice != decimal.Zero ? marketData.NDealPrice : marketData.NPreClose;
			}
			// Only a positive upper limit caps the price. The lower bound is applied
			// unconditionally, so a zero NLowLimit only keeps the result from going negative.
			if (marketData.NHighLimit > decimal.Zero)
			{
				price = Math.Min(price, marketData.NHighLimit);
			}
			return Math.Max(price, marketData.NLowLimit);
		}

		/// <summary>
		/// 数量向下取到 lot 的整数倍（lot 不大于0时按1），不足一手或为负时为0
		/// </summary>
		public static decimal GetQuantity(decimal quantity, int lot)
		{
			// Example: 250 with lot 100 gives Floor(2.5) × 100 = 200, and 50 gives 0. With lot 0
			// the quantity is just floored to a whole number.
			lot = Math.Max(lot, 1);
			return quantity <= decimal.Zero ? decimal.Zero : Math.Floor(quantity / lot) * lot;
		}

		/// <summary>
		/// 委托回报放进列表：已有的委托（同资金账号、委托编号或内部委托号）就地更新，新的放在最前（分页的只在第一页放，
		/// 总笔数都加）；可撤的在撤单列表中，勾选状态为 isSelected，不再可撤的移出。filter 为空时不筛选，列表为空时不放
		/// </summary>
		public static void AddOrderRows(CacheResult<StockOrder> cache, ObservableCollection<StockOrder> cancelOrderSource, ObservableCollection<StockOrder> orderSource,
			PageInfo orderPager, FilterOption cancelFilter, FilterOption orderFilter, bool isSelected)
		{
			OnUIThread(() =>
			{
				// 列表新的在前：先放旧的
				foreach (var order in Enumerable.Reverse(cache.List))
				{
					// Rows already present are patched in place. Only unmatched orders are
					// inserted, through AddRow, so the pager count and page size are respected.
					if (orderSource != null && IsMatch(orderFilter, order.StockCode, order.BsFlag) && UpdateOrder(orderSource, order) == null)
					{
						AddRow(orderSource, order, orderPager);
					}
					if (cancelOrderSource != null && IsMatch(cancelFilter, order.StockCode, order.BsFlag))
					{
						var row = UpdateOrder(cancelOrderSource, order);
						// A new order that is not cancelable is never added here, and cancelable
						// ones are inserted without paging. An existing row that stops being
						// cancelable is removed. One that still is stays put with its IsSelected
						// untouched.
						if (row == null && order.CancelEnabled)
						{
							order.IsSelected = isSelected;
							cancelOrderSource.Insert(0, order);
						}
						else if (row != null && !row.CancelEnabled)
						{
							cancelOrderSource.Remove(row);
						}
					}
				}
			});
		}

		/// <summary>
		/// 成交回报（含撤单）计入列表中的委托，不再可撤的移出撤单列表；成交放在成交列表最前（同 AddOrderRows 分页，
		/// 同一笔不重复放）。filter 为空时不筛选，列表为空时不放
		/// </summary>
		public static void AddDealRows(CacheResult<StockDeal> cache, FilterOption filter, ObservableCollection<StockOrder> cancelOrderSource,
			ObservableCollection<StockOrder> orderSource, ObservableCollection<StockDeal> dealSource, PageInfo dealPager)
		{
			OnUIThread(() =>
			{
				foreach (var deal in Enumerable.Reverse(cache.List))
				{
					// 两个列表可能是同一个委托对象，只计一次
					var orders = new[] { orderSource, cancelOrderSource }.Where(p => p != null)
						.SelectMany(p => p.Where(o => o.FundID == deal.FundID && o.Ordersno == deal.Ordersno)).Distinct().ToList();
					foreach (var order in orders)
					{
						StrategyManager.UpdateStrategyOrder(order, deal);
						order.RaisePropertyChanged(string.Empty);
						if (cancelOrderSource != null && !order.CancelEnabled)
						{
							cancelOrderSource.Remove(order);
						}
					}
					// A deal counts as already listed when FundID, Ordersno, MatchNo and MatchType
					// all match a row, so a repeated push is not inserted twice. A fill and a
					// cancel record with the same numbers differ by MatchType.
					if (dealSource != null && IsMatch(filter, deal.StockCode, deal.BsFlag)
						&& !dealSource.Any(p => p.FundID == deal.FundID && p.Ordersno == deal.Ordersno && p.MatchNo == deal.MatchNo && p.MatchType == deal.MatchType))
					{
						AddRow(dealSource, deal, dealPager);
					}
				}
			});
		}

		private static void OnUIThread(Action action)
		{
			var context = UIContext;
			// The action runs inline when no context is set or the caller is already on it.
			// Otherwise Send blocks until the action has run on the UI thread, so the lists are
			// updated when AddOrderRows or AddDealRows returns.
			if (context == null || context == SynchronizationContext.Current)
			{
				action();
			}
			else
			{
				context.Send(p => action(), null);
			}
		}

		private static bool IsMatch(FilterOption filter, string stockCode, string bsFlag)
		{
			return filter == null || filter.IsMatch(stockCode, bsFlag);
		}

		/// <summary>
		/// 列表中同一委托就地改成回报的内容（已计入的成交不变），返回它；没有时为 null
		/// </summary>
		private static StockOrder UpdateOrder(ObservableCollection<StockOrder> source, StockOrder order)
		{
			// A row matches on the same FundID plus either of two keys: the same Ordersno, checked
			// only when the report carries an accepted number, or the same non-empty InOrdersno.
			// Example: a row with InOrdersno X and Ordersno "0" is found by X when the accepted
			// report arrives, and takes its number.
			var row = source.FirstOrDefault(p => p.FundID == order.FundID && (IsAccepted(order) && p.Ordersno == order.Ordersno
				|| !string.IsNullOrEmpty(order.InOrdersno) && p.InOrdersno == order.InOrdersno));
			if (row != null && row != order)
			{
				// An unaccepted report never overwrites a number the row already has.
				row.Ordersno = IsAccepted(order) ? order.Ordersno : row.Ordersno;
				row.OrderPrice = order.OrderPrice;
				row.OrderQuantity = order.OrderQuantity;
				if (order.MatchQuantity > row.MatchQuantity)
				{
					// 取回报中更多的成交时，它已计入的成交也算本行已计入，成交回报不再重复加
					StrategyManager.CopyAppliedDeals(order, row);
				}
				// Quantities and amounts only grow, so a late older report cannot roll back fills.
				// IsCancel likewise stays true once set.
				row.MatchQuantity = Math.Max(row.MatchQuantity, order.MatchQuantity);
				row.MatchAmount = Math.Max(row.MatchAmount, order.MatchAmount);
				row.IsCancel |= order.IsCancel;
				row.IsTrash = order.IsTrash;
				row.HasError = order.HasError;
				row.Error = order.Error;
				row.RaisePropertyChanged(string.Empty);
			}
			return row;
		}

		private static bool IsAccepted(StockOrder order)
		{
			return !string.IsNullOrEmpty(order.Ordersno) && order.Ordersno != "0";
		}

		/// <summary>
		/// 总笔数加一；在第一页（或不分页）时放在最前，列表保持一页的行数
		/// </summary>
		private static void AddRow<T>(ObservableCollection<T> source, T row, PageInfo pager)
		{
			if (pager == null)
			{
				source.Insert(0, row);
				return;
			}
			// TotalCount grows even when a later page is shown and the row is not inserted. On
			// page 0 the bottom rows are dropped to stay within PageSize.
			pager.TotalCount++;
			if (pager.PageIndex == 0)
			{
				source.Insert(0, row);
				while (source.Count > pager.PageSize)
				{
					source.RemoveAt(source.Count - 1);
				}
			}
		}
	}
}
