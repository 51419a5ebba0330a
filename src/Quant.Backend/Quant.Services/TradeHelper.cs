/*
 * Tracks batch margin orders and counts reports per batch, with all shared state behind _lock.
 * AddMarginOrder registers an order under fundID_InOrdersno and counts one report for its batch.
 * CountMarginOrder also counts reports that have no order. RemoveMarginNo stops counting a batch.
 * DealReportsReceived finds tracked orders by fund and server order number, applies deals through
 * StrategyManager.UpdateStrategyOrder (which skips repeats), drops cancelled or fully matched
 * orders, and then publishes one fund refresh per distinct fund.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Models;
using Quant.Common.Events;
using Quant.Core;
using Quant.Framework;

namespace Quant.Services
{
	public static partial class TradeHelper
	{
		private static readonly object _lock = new object();

		/// <summary>
		/// 跟踪中的批量（融资融券）委托，键为 资金账号_内部委托号；全部成交或撤单后移除
		/// </summary>
		private static readonly Dictionary<string, StockOrder> _marginOrders = new Dictionary<string, StockOrder>();

		/// <summary>
		/// 每个批次号收到的回报数：跟踪的委托各一次，无可读委托的回报（如整批失败）一次
		/// </summary>
		private static readonly Dictionary<string, int> _marginNos = new Dictionary<string, int>();

		public static void AddMarginOrder(StockOrder order)
		{
			lock (_lock)
			{
				// Adding the same fund and internal number again replaces the earlier entry, but
				// still counts one more report for the batch.
				_marginOrders[order.FundID + "_" + order.InOrdersno] = order;
				CountMarginOrder(order.BatchNo);
			}
		}

		public static bool HasMarginOrder(string fundID, string inOrdersno)
		{
			lock (_lock)
			{
				return _marginOrders.ContainsKey(fundID + "_" + inOrdersno);
			}
		}

		/// <summary>
		/// 批次再计一条回报，返回该批次的回报数；批次号为空时不计
		/// </summary>
		public static int CountMarginOrder(string batchNo)
		{
			if (string.IsNullOrEmpty(batchNo))
			{
				return 0;
			}
			lock (_lock)
			{
				int count;
				// When the batch is absent, count stays 0, so the first call stores 1.
				_marginNos.TryGetValue(batchNo, out count);
				_marginNos[batchNo] = ++count;
				return count;
			}
		}

		public static int GetMarginNoOrderCount(string batchNo)
		{
			lock (_lock)
			{
				int count;
				return batchNo != null && _marginNos.TryGetValue(batchNo, out count) ? count : 0;
			}
		}

		/// <summary>
		/// 批次已回报完整，不再计数；其中的委托仍跟踪到成交或撤单
		/// </summary>
		public static void RemoveMarginNo(string batchNo)
		{
			lock (_lock)
			{
				if (batchNo != null)
				{
					_marginNos.Remove(batchNo);
				}
			}
		}

		/// <summary>
		/// 成交回报（StrategyDealsReceivedEvent，后台线程）：计入跟踪中的委托，全部成交或已撤的不再跟踪
		/// </summary>
		public static void DealReportsReceived(List<StockDeal> deals)
		{
			try
			{
				lock (_lock)
				{
					foreach (StockDeal deal in deals)
					{
						// A linear scan by server order number, because the dictionary is keyed by
						// internal number.
						StockOrder order = _marginOrders.Values.FirstOrDefault(p => p.FundID == deal.FundID && p.Ordersno == deal.Ordersno);
						if (order == null)
						{
							continue;
						}
						StrategyManager.UpdateStrategyOrder(order, deal);
						// The >= check also drops an order whose match quantity overshoots its
						// order quantity.
						if (order.IsCancel || order.MatchQuantity >= order.OrderQuantity)
						{
							_marginOrders.Remove(order.FundID + "_" + order.InOrdersno);
						}
					}
				}
				// 成交改变了资金，刷新各资金账号的资金
				foreach (string fundID in deals.Select(p => p.FundID).Distinct())
				{
					// The refresh runs outside the lock. An exception anywhere ends the handling
					// of the whole list and is only logged.
					StockFund fund = StockManager.GetStockFund(fundID);
					if (fund != null)
					{
						ServiceProvider.GetEvent<AccountFundRefreshEvent>().Publish(fund);
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("处理成交回报异常", ex);
			}
		}
	}
}
