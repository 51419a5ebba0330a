/*
 * Account queries against the trading API. Each sends a function number with a fundid parameter
 * and maps the first result row, or every row for holdings, into a model. FirstRow turns a failed
 * call or an empty table into null. Each caller then picks its own fallback: null, an empty
 * collection or zero. AccountFundID substitutes the logged-in account when no fund ID is given.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Quant.Common.Models;
using Quant.Core;

namespace Quant.Services
{
	// 资金、持仓、信用资产和可交易数量（功能号 100002 资金、330305 持仓、330306 信用资产、330307 最大可交易数量）；fundID 为空时查当前账号
	public static partial class StockManager
	{
		/// <summary>
		/// 资金；信用账户另有可用保证金。查不到时为 null
		/// </summary>
		public static StockFund GetStockFund(string fundID = "")
		{
			DataRow row = FirstRow(StockApi.DoTrade("100002", "fundid:" + AccountFundID(fundID)));
			if (row == null)
			{
				return null;
			}
			return new StockFund
			{
				FundID = row["fundid"].ToString(),
				Fundavl = DataConvert.ToDecimal(row["fundavl"]),
				StockValue = DataConvert.ToDecimal(row["stockvalue"]),
				AvailableMargin = DataConvert.ToDecimal(row["marginavl"])
			};
		}

		/// <summary>
		/// 持仓；查不到时为空列表
		/// </summary>
		public static ObservableCollection<StockAsset> GetStockShare(string fundID)
		{
			// A failed call gives an empty collection rather than null, so bound views can use the
			// result directly. Otherwise there is one StockAsset per returned row.
			DataResult result = StockApi.DoTrade("330305", "fundid:" + AccountFundID(fundID));
			if (!result.IsSuccess)
			{
				return new ObservableCollection<StockAsset>();
			}
			return new ObservableCollection<StockAsset>(StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().Select(row => new StockAsset
			{
				FundID = row["fundid"].ToString(),
				MarketID = row["market"].ToString(),
				StockCode = row["stkcode"].ToString(),
				StockName = row["stkname"].ToString(),
				StockQuantity = DataConvert.ToDecimal(row["stkbal"]),
				AvailableQuantity = DataConvert.ToDecimal(row["stkavl"]),
				CostPrice = DataConvert.ToDecimal(row["costprice"]),
				Price = DataConvert.ToDecimal(row["lastprice"]),
				MarketValue = DataConvert.ToDecimal(row["mktval"]),
				Profit = DataConvert.ToDecimal(row["profit"])
			}));
		}

		/// <summary>
		/// 当前账号在 price 价格下的可卖、可买、可融资买入、可融券卖出数量；allowMargin 为 false（证券不可融资融券）时后两者为0。查不到时为 null
		/// </summary>
		public static StockSum GetStockSum(string marketID, string stockCode, decimal price, bool allowMargin)
		{
			// Always queries the current account, because AccountFundID is handed an empty ID. The
			// price is sent with the query.
			DataRow row = FirstRow(StockApi.DoTrade("330307", string.Format("fundid:{0},market:{1},stkcode:{2},price:{3}", AccountFundID(""), marketID, stockCode, price)));
			if (row == null)
			{
				return null;
			}
			return new StockSum
			{
				MarketID = marketID,
				StockCode = stockCode,
				Price = price,
				Available = DataConvert.ToDecimal(row["maxsell"]),
				AvailableBuy = DataConvert.ToDecimal(row["maxbuy"]),
				FinancingBuy = allowMargin ? DataConvert.ToDecimal(row["maxfinancebuy"]) : 0,
				MarginSell = allowMargin ? DataConvert.ToDecimal(row["maxshortsell"]) : 0
			};
		}

		/// <summary>
		/// 可用授信额度（信用账户；普通账户为0）；moneyType 0 为人民币
		/// </summary>
		public static decimal GetAvailableCredit(string moneyType, string fundID)
		{
			DataRow row = FirstRow(StockApi.DoTrade("330306", string.Format("fundid:{0},moneytype:{1}", AccountFundID(fundID), moneyType)));
			return row == null ? 0 : DataConvert.ToDecimal(row["creditavl"]);
		}

		/// <summary>
		/// 一个证券的可卖数量，没有持仓时为0
		/// </summary>
		public static decimal GetAvailableQuantity(string marketID, string stockCode, string fundID)
		{
			// Reuses the holdings function filtered by market and code, and reads stkavl from the
			// first row.
			DataRow row = FirstRow(StockApi.DoTrade("330305", string.Format("fundid:{0},market:{1},stkcode:{2}", AccountFundID(fundID), marketID, stockCode)));
			return row == null ? 0 : DataConvert.ToDecimal(row["stkavl"]);
		}

		private static DataRow FirstRow(DataResult result)
		{
			if (!result.IsSuccess)
			{
				return null;
			}
			DataTable table = StockApi.GetDataTableFromResult(result.Result);
			// Only the first row is used, and any further rows are ignored.
			return table.Rows.Count == 0 ? null : table.Rows[0];
		}

		private static string AccountFundID(string fundID)
		{
			// Null or empty falls back to the logged-in account's FundID.
			return string.IsNullOrEmpty(fundID) ? AccountManager.Account.FundID : fundID;
		}
	}
}
