/*
 * Keeps a thread-safe map from fund ID plus "_" plus order number to the latest StockOrder
 * received. RecordOrder writes to the map and GetCancelOrder reads from it, so a cancel path can
 * look up an order by those two values.
 */
using System.Collections.Concurrent;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class GlobalCache
	{
		private static readonly ConcurrentDictionary<string, StockOrder> _seenOrders = new ConcurrentDictionary<string, StockOrder>();

		/// <summary>
		/// 程序收到过的委托（按资金账号、委托编号），没有时为 null
		/// </summary>
		public static StockOrder GetCancelOrder(string fundID, string ordersno)
		{
			StockOrder order;
			_seenOrders.TryGetValue(fundID + "_" + ordersno, out order);
			return order;
		}

		/// <summary>
		/// 记下收到的委托，委托编号为空或"0"（未受理）的不记；同一委托以后收到的为准
		/// </summary>
		public static void RecordOrder(StockOrder order)
		{
			if (order != null && !string.IsNullOrEmpty(order.Ordersno) && order.Ordersno != "0")
			{
				_seenOrders[order.FundID + "_" + order.Ordersno] = order;
			}
		}
	}
}
