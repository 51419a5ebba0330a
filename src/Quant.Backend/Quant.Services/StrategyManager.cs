/*
 * Applies deal reports to orders so that each deal counts at most once per order object.
 * _appliedDeals attaches a set of "type_matchNo" keys to each order object. ConditionalWeakTable
 * lets that entry go away with the order. IsNewDeal adds the key and reports whether it was new.
 * CopyAppliedDeals lets another object for the same order share that history, so a deal counted on
 * one copy is skipped on the other.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StrategyManager
	{
		/// <summary>
		/// 每个委托已计入的成交（类型_成交编号），同一笔成交从两条路径到达时只计一次
		/// </summary>
		private static readonly ConditionalWeakTable<object, HashSet<string>> _appliedDeals = new ConditionalWeakTable<object, HashSet<string>>();

		/// <summary>
		/// 把成交回报计入委托：成交加到已成交数量、金额，撤单、部撤标记为已撤
		/// </summary>
		public static void UpdateStrategyOrder(StockOrder order, StockDeal deal)
		{
			// The null checks come first, so no key is recorded for null input. Because the key
			// includes the type, a fill and a cancel with the same match number count separately.
			if (order == null || deal == null || !IsNewDeal(order, deal.MatchNo, deal.MatchType.ToString()))
			{
				return;
			}
			if (deal.MatchType == MatchType.CJ)
			{
				order.MatchQuantity += deal.MatchQuantity;
				order.MatchAmount += deal.MatchAmount;
			}
			else
			{
				// Any type other than CJ only marks the order cancelled; quantities are unchanged.
				order.IsCancel = true;
			}
		}

		public static void UpdateStrategyOrder(OptionOrder order, OptionDeal deal)
		{
			if (order == null || deal == null || !IsNewDeal(order, deal.MatchNo, ""))
			{
				return;
			}
			order.MatchQuantity += deal.MatchQuantity;
			order.MatchAmount += deal.MatchAmount;
		}

		/// <summary>
		/// 同一委托的另一份已计入的成交，也记为本份已计入
		/// </summary>
		public static void CopyAppliedDeals(object from, object to)
		{
			HashSet<string> applied;
			if (_appliedDeals.TryGetValue(from, out applied))
			{
				HashSet<string> target = _appliedDeals.GetValue(to, p => new HashSet<string>());
				lock (applied)
				{
					lock (target)
					{
						target.UnionWith(applied);
					}
				}
			}
		}

		private static bool IsNewDeal(object order, string matchNo, string matchType)
		{
			// 没有成交编号的无法识别重复，每次都计入
			if (string.IsNullOrEmpty(matchNo))
			{
				return true;
			}
			// HashSet is not thread-safe, so every read and write of a set happens under a lock on
			// that set.
			HashSet<string> applied = _appliedDeals.GetValue(order, p => new HashSet<string>());
			lock (applied)
			{
				return applied.Add(matchType + "_" + matchNo);
			}
		}
	}
}
