/*
 * Queries today's orders and deals and pages them in memory. Both order overloads share
 * QueryStockOrders: the full matching list is always fetched, then cut to top or sliced by PageOf.
 * TradeFundID swaps an empty fund ID for the logged-in account's. Table rows are mapped by
 * ReadOrderRow and ReadDealRow, and a failed call gives an empty collection. ParseTradeTime is
 * internal so the finance and order-placing code parse server times the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Quant.Common.Models;
using Quant.Core;

namespace Quant.Services
{
	// 当日委托、成交查询（功能号 330303、330304），策略号、交易号为负数时不限
	public static partial class StrategyManager
	{
		/// <summary>
		/// 委托：status 为委托状态（0 未成交、2 已成、6 已撤，-1 不限），cancelable 为 true 时只查可撤的；top 大于0时只取最新的 top 笔
		/// </summary>
		public static ObservableCollection<StockOrder> GetStrategyOrder(int strategyNo, int status, int tradeNo, bool cancelable, string fundID, int top = 0)
		{
			List<StockOrder> orders = QueryStockOrders(strategyNo, status, tradeNo, cancelable, fundID);
			// Take keeps the first top rows in the order the server returned them. A top of 0 or
			// below keeps them all.
			return new ObservableCollection<StockOrder>(top > 0 ? orders.Take(top) : orders);
		}

		/// <summary>
		/// 委托的一页，pageInfo 的 TotalCount 设为总笔数
		/// </summary>
		public static ObservableCollection<StockOrder> GetStrategyOrder(int strategyNo, int status, int tradeNo, PageInfo pageInfo, string fundID, bool cancelable = false)
		{
			// Paging happens on the client after every matching order has been fetched.
			return PageOf(QueryStockOrders(strategyNo, status, tradeNo, cancelable, fundID), pageInfo);
		}

		/// <summary>
		/// 成交（含撤单成交）的一页：matchType 为成交类型（0 成交、1 撤单，-1 不限）
		/// </summary>
		public static ObservableCollection<StockDeal> GetStrategyDeal(int strategyNo, int matchType, int tradeNo, PageInfo pageInfo, string fundID)
		{
			DataResult result = StockApi.DoTrade("330304", string.Format("fundid:{0},strategyno:{1},tradeno:{2},matchtype:{3}", TradeFundID(fundID), strategyNo, tradeNo, matchType));
			// A failed call pages an empty list, so TotalCount becomes 0.
			List<StockDeal> deals = result.IsSuccess ? StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().Select(ReadDealRow).ToList() : new List<StockDeal>();
			return PageOf(deals, pageInfo);
		}

		/// <summary>
		/// Convert.ToString turns null or DBNull into an empty string. That fails to parse, so any
		/// missing or unparsable time becomes StockHelper.Now. A time-only value such as "09:30:15"
		/// parses to the current date at that time.
		/// </summary>
		internal static DateTime ParseTradeTime(object value)
		{
			DateTime date;
			return DateTime.TryParse(Convert.ToString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : StockHelper.Now;
		}

		private static List<StockOrder> QueryStockOrders(int strategyNo, int status, int tradeNo, bool cancelable, string fundID)
		{
			// The cancelable flag is sent as 1 or 0.
			DataResult result = StockApi.DoTrade("330303", string.Format("fundid:{0},strategyno:{1},tradeno:{2},status:{3},cancelable:{4}", TradeFundID(fundID), strategyNo, tradeNo, status, cancelable ? 1 : 0));
			return result.IsSuccess ? StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().Select(ReadOrderRow).ToList() : new List<StockOrder>();
		}

		/// <summary>
		/// A null pageInfo returns everything. Otherwise TotalCount is updated first, PageIndex is
		/// capped at PageCount - 1 (e.g. index 5 with PageCount 3 becomes 2), and then Skip/Take
		/// cut the slice. For example, index 2 with size 20 gives items 40–59.
		/// </summary>
		private static ObservableCollection<T> PageOf<T>(List<T> items, PageInfo pageInfo)
		{
			if (pageInfo == null)
			{
				return new ObservableCollection<T>(items);
			}
			pageInfo.TotalCount = items.Count;
			pageInfo.PageIndex = Math.Min(pageInfo.PageIndex, pageInfo.PageCount - 1);
			return new ObservableCollection<T>(items.Skip(pageInfo.PageIndex * pageInfo.PageSize).Take(pageInfo.PageSize));
		}

		private static string TradeFundID(string fundID)
		{
			// A null or empty fund ID falls back to the logged-in account.
			return string.IsNullOrEmpty(fundID) ? AccountManager.Account.FundID : fundID;
		}

		private static StockOrder ReadOrderRow(DataRow row)
		{
			// Status matters only to IsCancel: code 6 marks the order cancelled, and every other
			// code leaves it false.
			int status = DataConvert.ToInt32(row["status"]);
			return new StockOrder
			{
				FundID = row["fundid"].ToString(),
				CustID = row["custid"].ToString(),
				StrategyNo = DataConvert.ToInt32(row["strategyno"]),
				TradeNo = DataConvert.ToInt32(row["tradeno"]),
				Ordersno = row["ordersno"].ToString(),
				InOrdersno = row["inordersno"].ToString(),
				Market = row["market"].ToString(),
				StockCode = row["stkcode"].ToString(),
				StockName = row["stkname"].ToString(),
				BsFlag = row["bsflag"].ToString(),
				CreditType = row["credittype"].ToString(),
				OrderPrice = DataConvert.ToDecimal(row["price"]),
				OrderQuantity = DataConvert.ToDecimal(row["qty"]),
				MatchQuantity = DataConvert.ToDecimal(row["matchqty"]),
				MatchAmount = DataConvert.ToDecimal(row["matchamt"]),
				IsCancel = status == 6,
				CreatedOn = ParseTradeTime(row["ordertime"]),
				PositionStatus = PositionStatus.Open
			};
		}

		private static StockDeal ReadDealRow(DataRow row)
		{
			// The integer match type is cast to MatchType without a range check. IsMatched is true
			// for every row, including cancel rows.
			return new StockDeal
			{
				FundID = row["fundid"].ToString(),
				StrategyNo = DataConvert.ToInt32(row["strategyno"]),
				TradeNo = DataConvert.ToInt32(row["tradeno"]),
				Ordersno = row["ordersno"].ToString(),
				MatchNo = row["matchno"].ToString(),
				MatchType = (MatchType)DataConvert.ToInt32(row["matchtype"]),
				Market = row["market"].ToString(),
				StockCode = row["stkcode"].ToString(),
				StockName = row["stkname"].ToString(),
				BsFlag = row["bsflag"].ToString(),
				CreditType = row["credittype"].ToString(),
				OrderPrice = DataConvert.ToDecimal(row["orderprice"]),
				MatchPrice = DataConvert.ToDecimal(row["matchprice"]),
				MatchQuantity = DataConvert.ToDecimal(row["matchqty"]),
				MatchAmount = DataConvert.ToDecimal(row["matchamt"]),
				MatchTime = ParseTradeTime(row["matchtime"]),
				IsMatched = true
			};
		}
	}
}
