/*
 * Builds the finance process requests and maps their replies. Parameters are one comma-separated
 * key:value string sent through StockApi.DoTrade, and each returned table row becomes one model.
 * The prefixes in _financeUnits are used both ways: StartFinanceTrade writes keys such as
 * "b1amount", and ReadFinanceUnit reads columns such as "b1_amount". A failed call gives an empty
 * list, so callers cannot tell a failure from no rows. The record query takes an optional
 * PageInfo, and the overload without one passes null to get every row.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Quant.Common.Models;
using Quant.Core;
using Quant.Core.Utils;

namespace Quant.Services
{
	// 融易点（固收理财）流程：启动、查询（功能号 830920、830921），执行流水（830924）；各单元的键前缀为 a、b1、b2、c
	public static partial class StrategyManager
	{
		/// <summary>
		/// The index lines up with the units array in StartFinanceTrade: UnitA→"a", UnitBBuy→"b1",
		/// UnitBSell→"b2", UnitC→"c". Reordering either array would send one unit's settings under
		/// another unit's keys.
		/// </summary>
		private static readonly string[] _financeUnits = { "a", "b1", "b2", "c" };

		/// <summary>
		/// 资金账号、策略号下当天的流程，新的在前；查不到时为空列表
		/// </summary>
		public static List<FixedFinanceOrder> GetFinanceTradeOrder(string fundID, int strategyNo)
		{
			// fundID goes into the key:value list as-is, so it must not contain ',' or ':'.
			DataResult result = StockApi.DoTrade("830921", string.Format("fundid:{0},strategyno:{1}", fundID, strategyNo));
			if (!result.IsSuccess)
			{
				return new List<FixedFinanceOrder>();
			}
			// The tradenolist column holds a JSON array of ints. Each unit is read with the same
			// prefixes that StartFinanceTrade uses.
			return StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().Select(row => new FixedFinanceOrder
			{
				ID = DataConvert.ToInt32(row["id"]),
				FundID = row["fundid"].ToString(),
				StrategyNo = DataConvert.ToInt32(row["strategyno"]),
				TradeType = row["creditflag"].ToString(),
				Amount = DataConvert.ToDecimal(row["amount"]),
				Status = row["status"].ToString(),
				StatusText = row["statustext"].ToString(),
				Progress = DataConvert.ToDecimal(row["progress"]),
				TradeNoList = Serializer.ParseJson<List<int>>(row["tradenolist"].ToString()),
				UnitA = ReadFinanceUnit(row, "a"),
				UnitBBuy = ReadFinanceUnit(row, "b1"),
				UnitBSell = ReadFinanceUnit(row, "b2"),
				UnitC = ReadFinanceUnit(row, "c")
			}).ToList();
		}

		/// <summary>
		/// 启动流程：各单元的标的、信用类型、价格档位和金额（万元），B2、C 单元没有标的时由服务器取 B1、A 的
		/// </summary>
		public static DataResult StartFinanceTrade(FixedFinanceOrder order)
		{
			var units = new[] { order.UnitA, order.UnitBBuy, order.UnitBSell, order.UnitC };
			// InvariantCulture keeps the decimal point as '.'. For example, an amount of 12.5 is
			// sent as "12.5" and not "12,5", which would also break the comma-separated list.
			var parameter = string.Format(CultureInfo.InvariantCulture, "fundid:{0},strategyno:{1},creditflag:{2},amount:{3}", order.FundID, order.StrategyNo, order.TradeType, order.Amount);
			for (int i = 0; i < units.Length; i++)
			{
				var unit = units[i];
				// A null unit sends none of its prefixed keys.
				if (unit == null)
				{
					continue;
				}
				var prefix = _financeUnits[i];
				if (unit.SelectedStock != null)
				{
					// For example, prefix "b1", market "1" and code "600000" append
					// ",b1market:1,b1stkcode:600000".
					parameter += string.Format(",{0}market:{1},{0}stkcode:{2}", prefix, unit.SelectedStock.MarketID, unit.SelectedStock.StockCode);
				}
				// A missing source formats as an empty value, e.g.
				// ",acredittype:,apricelevel:2,aamount:10".
				parameter += string.Format(CultureInfo.InvariantCulture, ",{0}credittype:{1},{0}pricelevel:{2},{0}amount:{3}", prefix,
					unit.TradeTypeSource == null ? null : unit.TradeTypeSource.SelectedValue, unit.PriceSource == null ? null : unit.PriceSource.SelectedValue, unit.Amount);
			}
			return StockApi.DoTrade("830920", parameter);
		}

		/// <summary>
		/// 执行流水，新的在前：id 为流程ID、0 为全部流程；beginDate、endDate 为 yyyyMMdd，0 为当天
		/// </summary>
		public static List<FixedFinanceRecord> GetFinanceTradeRecords(string fundID, int strategyNo, int id, int beginDate, int endDate)
		{
			return GetFinanceTradeRecords(fundID, strategyNo, id, null, beginDate, endDate);
		}

		/// <summary>
		/// 执行流水的一页（pageInfo 为 null 时为全部），pageInfo 的 TotalCount 设为总条数
		/// </summary>
		public static List<FixedFinanceRecord> GetFinanceTradeRecords(string fundID, int strategyNo, int id, PageInfo pageInfo, int beginDate, int endDate)
		{
			// Without pageInfo, pageindex and pagesize are both sent as 0.
			DataResult result = StockApi.DoTrade("830924", string.Format("fundid:{0},strategyno:{1},id:{2},begindate:{3},enddate:{4},pageindex:{5},pagesize:{6}",
				fundID, strategyNo, id, beginDate, endDate, pageInfo != null ? pageInfo.PageIndex : 0, pageInfo != null ? pageInfo.PageSize : 0));
			if (!result.IsSuccess)
			{
				return new List<FixedFinanceRecord>();
			}
			// The rows are materialized once so they can be counted and then mapped.
			var rows = StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().ToList();
			if (pageInfo != null)
			{
				// The total is read from the first row's "total" column. An empty result sets
				// TotalCount to 0.
				pageInfo.TotalCount = rows.Count > 0 ? DataConvert.ToInt32(rows[0]["total"]) : 0;
			}
			// FundID is taken from the argument, not from the row. CreatedOn goes through
			// ParseTradeTime, so a bad time becomes the current time.
			return rows.Select(row => new FixedFinanceRecord
			{
				FundID = fundID,
				StrategyNo = DataConvert.ToInt32(row["strategyno"]),
				TradeNo = DataConvert.ToInt32(row["tradeno"]),
				ExecuteUnit = row["executeunit"].ToString(),
				Market = row["market"].ToString(),
				StockCode = row["stkcode"].ToString(),
				BsFlag = row["bsflag"].ToString(),
				CreditType = row["credittype"].ToString(),
				MatchTypeText = StockHelper.GetTradeType(row["bsflag"].ToString(), "", row["credittype"].ToString()),
				MatchAmount = DataConvert.ToDecimal(row["matchamt"]),
				Content = row["content"].ToString(),
				CreatedOn = ParseTradeTime(row["time"])
			}).ToList();
		}

		/// <summary>
		/// Reads the columns named unit + "_field". For example, unit "c" reads c_tradeno,
		/// c_amount, c_status, c_stkcode, c_market and c_credittype. SelectedStock is whatever the
		/// dictionary lookup returns for that code and market.
		/// </summary>
		private static FixedFinanceUnitModel ReadFinanceUnit(DataRow row, string unit)
		{
			var model = new FixedFinanceUnitModel
			{
				TradeNo = DataConvert.ToInt32(row[unit + "_tradeno"]),
				Amount = DataConvert.ToDecimal(row[unit + "_amount"]),
				Status = row[unit + "_status"].ToString(),
				SelectedStock = StockDictionary.GetStockByCode(row[unit + "_stkcode"].ToString(), row[unit + "_market"].ToString())
			};
			// The credit type is set after the initializer because it is a member of
			// TradeTypeSource, not of the model itself.
			model.TradeTypeSource.SelectedValue = row[unit + "_credittype"].ToString();
			return model;
		}
	}
}
