// Stand-in for the trade gateway's stock functions, answered from StockState. The fund is `fundid`, else the account
// logged in on the connection; market is the market id (1 SH, 2 SZ); times are yyyy-MM-dd HH:mm:ss.
//   100002 资金查询      fundid → fundid moneytype fundbal fundavl frozen stockvalue totalasset creditflag (0 普通、1 信用)
//                        creditline creditavl financedebt shortdebt marginavl
//   330301 委托          market stkcode bsflag (B、S) credittype (0 普通、1 融资买入/卖券还款、2 融券卖出/买券还券) price qty
//                        pricetype (0 限价，只支持限价) strategyno tradeno inordersno remark → the order row (below)
//   330302 撤单          ordersno → the order row
//   330303 委托查询      strategyno tradeno status (0 未成交、2 已成、6 已撤) cancelable (1 只查可撤的)；负数或空为不限，新的在前
//                        → fundid custid ordersno inordersno market stkcode stkname bsflag credittype price qty matchqty matchamt
//                        cancelqty status strategyno tradeno ordertime remark
//   330304 成交查询      strategyno tradeno matchtype (0 成交、1 撤单) → fundid ordersno matchno matchtype market stkcode stkname
//                        bsflag credittype orderprice matchprice matchqty matchamt matchtime strategyno tradeno
//   330305 持仓查询      market stkcode (空为全部) → fundid market stkcode stkname stkbal stkavl costprice lastprice mktval profit
//   330306 信用资产查询  moneytype → creditline creditavl financedebt shortdebt marginavl creditfrozen（普通账户均为0）
//   330307 最大可交易数量 market stkcode price → maxbuy maxsell maxfinancebuy maxshortsell
//   330308 卖出方式查询  market stkcode price qty secuid → selltype (1 普通卖出、2 有融资负债，普通卖出按卖券还款处理)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Quant.Stubs.GatewayService;

namespace Quant.Stubs
{
	public class GatewayStock
	{
		private readonly StockState _state;

		public GatewayStock(StubServer server)
		{
			_state = server.Stock;
			var f = server.Gateway.Functions;
			f["100002"] = QueryFund;
			f["330301"] = p => Rows(OrderRow(_state.Place(Fund(p), Get(p, "market"), Get(p, "stkcode"), Get(p, "bsflag"), Get(p, "credittype"), Dec(p, "price"),
				Dec(p, "qty"), Int(p, "strategyno"), Int(p, "tradeno"), Get(p, "inordersno"), Get(p, "remark"), Get(p, "pricetype"))));
			f["330302"] = p => Rows(OrderRow(_state.Cancel(Fund(p), Get(p, "ordersno"))));
			f["330303"] = p => _state.Orders(Fund(p)).Where(o => Match(p, "strategyno", o.StrategyNo) && Match(p, "tradeno", o.TradeNo) && Match(p, "status", o.Status)
				&& (Get(p, "cancelable") != "1" || o.Status == 0)).AsEnumerable().Reverse().Select(OrderRow).ToList();
			f["330304"] = p => _state.Deals(Fund(p)).Where(d => Match(p, "strategyno", d.Order.StrategyNo) && Match(p, "tradeno", d.Order.TradeNo) && Match(p, "matchtype", d.MatchType))
				.AsEnumerable().Reverse().Select(DealRow).ToList();
			f["330305"] = QueryHoldings;
			f["330306"] = QueryCredit;
			f["330307"] = QueryMax;
			f["330308"] = p => Rows(Row("selltype", _state.Fund(Fund(p)).FinanceDebt > 0 ? "2" : "1"));
		}

		private List<Dictionary<string, object>> QueryFund(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			decimal stockValue = _state.StockValue(fund);
			return Rows(_state.Read(() =>
			{
				StockFundState f = _state.Fund(fund);
				return Credit(fund, Row("fundid", f.FundId, "moneytype", "0", "fundbal", f.FundAvl + f.Frozen, "fundavl", f.FundAvl, "frozen", f.Frozen, "stockvalue", stockValue,
					"totalasset", f.FundAvl + f.Frozen + stockValue, "creditflag", f.IsCredit ? "1" : "0"));
			}));
		}

		private List<Dictionary<string, object>> QueryCredit(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			return Rows(_state.Read(() => Credit(fund, Row("fundid", fund, "moneytype", "0"))));
		}

		private Dictionary<string, object> Credit(string fund, Dictionary<string, object> row)
		{
			StockFundState f = _state.Fund(fund);
			List<StockHolding> holdings = _state.Holdings(fund);
			row["creditline"] = f.CreditLine;
			row["creditavl"] = f.CreditAvl(holdings);
			row["financedebt"] = f.FinanceDebt;
			row["shortdebt"] = f.ShortDebt(holdings);
			row["marginavl"] = f.MarginAvl;
			row["creditfrozen"] = f.CreditFrozen;
			return row;
		}

		private List<Dictionary<string, object>> QueryHoldings(Dictionary<string, string> p)
		{
			string fund = Fund(p), market = StockState.MarketOf(Get(p, "market")), code = Get(p, "stkcode");
			_state.Fund(fund);
			return _state.Holdings(fund).Where(h => (h.Balance > 0 || h.Available > 0) && (market.Length == 0 || h.Security.Market == market) && (code.Length == 0 || h.Security.Code == code))
				.Select(h =>
				{
					decimal last = _state.LastPrice(h.Security);
					return Row("fundid", fund, "market", MarketData.MarketId(h.Security.Market).ToString(), "stkcode", h.Security.Code, "stkname", h.Security.Name,
						"stkbal", h.Balance, "stkavl", h.Available, "costprice", Math.Round(h.CostPrice, 4), "lastprice", last, "mktval", h.Balance * last,
						"profit", Math.Round((last - h.CostPrice) * h.Balance, 2));
				}).ToList();
		}

		private List<Dictionary<string, object>> QueryMax(Dictionary<string, string> p)
		{
			Security s = _state.Tradable(Get(p, "market"), Get(p, "stkcode"));
			var max = _state.MaxQuantities(Fund(p), s, Dec(p, "price"));
			return Rows(Row("maxbuy", max.Buy, "maxsell", max.Sell, "maxfinancebuy", max.FinanceBuy, "maxshortsell", max.ShortSell));
		}

		private static Dictionary<string, object> OrderRow(StockOrderState o)
		{
			return Row("fundid", o.FundId, "custid", o.CustId, "ordersno", o.Ordersno, "inordersno", o.InOrdersno, "market", o.MarketId, "stkcode", o.Code,
				"stkname", o.Security.Name, "bsflag", o.BsFlag, "credittype", o.CreditType, "price", o.Price, "qty", o.Quantity, "matchqty", o.MatchQty,
				"matchamt", o.MatchQty * o.Price, "cancelqty", o.CancelQty, "status", o.Status, "strategyno", o.StrategyNo, "tradeno", o.TradeNo,
				"ordertime", o.Time, "remark", o.Remark);
		}

		private static Dictionary<string, object> DealRow(StockDealState d)
		{
			StockOrderState o = d.Order;
			return Row("fundid", o.FundId, "ordersno", o.Ordersno, "matchno", d.Matchno, "matchtype", d.MatchType, "market", o.MarketId, "stkcode", o.Code,
				"stkname", o.Security.Name, "bsflag", o.BsFlag, "credittype", o.CreditType, "orderprice", o.Price, "matchprice", d.Price, "matchqty", d.Quantity,
				"matchamt", d.Price * d.Quantity, "matchtime", d.Time, "strategyno", o.StrategyNo, "tradeno", o.TradeNo);
		}

		// A filter key: absent or negative matches every value.
		private static bool Match(Dictionary<string, string> p, string key, int value)
		{
			return Get(p, key).Length == 0 || Int(p, key) < 0 || Int(p, key) == value;
		}

	}
}
