// Stand-in for the broker's stock counter behind the trade gateway: funds and credit per fund (accounts.csv: fundavl,
// type, and for a credit account creditline, financedebt, marginavl), holdings (positions.csv), and limit orders.
// An order is checked (code, price within the day's limits, lot, quantity at most MaxOrderQuantity, funds, holdings,
// credit), accepted and matched at once against the code's last price: a buy at or above it, a sell at or below it, fills
// whole at its limit price; else it rests until cancelled. Shares bought today are sellable today only for the securities
// marked t0 in securities.csv (T+0, as the gold and cross-border ETFs), else from the next day (T+1). Credit types:
// 0 plain; 1 financing (B 融资买入 adds to the debt, S 卖券还款 repays it); 2 short (S 融券卖出, B 买券还券). A plain sell
// of a credit account with financing debt repays the debt first. Credit trades use margin and credit one for one.
// Each accepted or rejected order, each fill and each cancel is pushed over the feed (market 0, service 1) as the
// order (interface 2), deal (interface 3) and cancel (interface 5 and a deal of nMatchType 1) reports StockManager parses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Quant.Stubs
{
	public class StockFundState
	{
		public string FundId, CustId;
		public bool IsCredit;
		// Frozen: cash held by resting buys; CreditFrozen: credit held by resting credit orders.
		public decimal FundAvl, Frozen, CreditLine, FinanceDebt, CreditFrozen, MarginAvl;

		public decimal ShortDebt(IEnumerable<StockHolding> holdings) => holdings.Sum(h => h.ShortAmount);
		public decimal CreditAvl(IEnumerable<StockHolding> holdings) => IsCredit ? Math.Max(CreditLine - FinanceDebt - ShortDebt(holdings) - CreditFrozen, 0) : 0;
	}

	public class StockHolding
	{
		public string FundId;
		public Security Security;
		// Balance: shares held; Available: sellable now (not today's buys unless T+0, not held by resting sells); Short*: shares sold short.
		public long Balance, Available, ShortQty;
		public decimal CostPrice, ShortAmount;
	}

	public class StockOrderState
	{
		public string FundId, CustId, MarketId, Code, Ordersno, InOrdersno, BsFlag, CreditType, PriceType, Remark, Time;
		public Security Security;
		public int StrategyNo, TradeNo;
		public decimal Price;
		public long Quantity, MatchQty, CancelQty;
		// 0 已报（未成交）、2 已成、6 已撤
		public int Status;

		public bool IsBuy => BsFlag == "B";
		public decimal Amount => Price * Quantity;
	}

	public class StockDealState
	{
		public StockOrderState Order;
		public string Matchno, Time;
		// 0 成交、1 撤单
		public int MatchType;
		public decimal Price;
		public long Quantity;
	}

	public class StockState
	{
		public const long MaxOrderQuantity = 1000000, Lot = 100;

		private readonly object _lock = new object();
		private readonly StubServer _server;
		private readonly Dictionary<string, StockFundState> _funds = new Dictionary<string, StockFundState>();
		private readonly List<StockHolding> _holdings = new List<StockHolding>();
		private readonly List<StockOrderState> _orders = new List<StockOrderState>();
		private readonly List<StockDealState> _deals = new List<StockDealState>();
		private int _lastOrder = 1000, _lastMatch;

		public StockState(StubServer server, string dataDir)
		{
			_server = server;
			foreach (Account a in server.Data.Accounts)
			{
				_funds[a.FundId] = new StockFundState { FundId = a.FundId, CustId = a.CustId, IsCredit = a.Type == "credit", FundAvl = a.FundAvl };
			}
			foreach (var r in MarketData.ReadCsv(dataDir, "accounts.csv"))
			{
				StockFundState f;
				if (_funds.TryGetValue(r("fundid"), out f) && f.IsCredit)
				{
					f.CreditLine = MarketData.Dec(r("creditline"));
					f.FinanceDebt = MarketData.Dec(r("financedebt"));
					f.MarginAvl = MarketData.Dec(r("marginavl"));
				}
			}
			foreach (var r in MarketData.ReadCsv(dataDir, "positions.csv"))
			{
				Security s = server.Data.Find(r("market"), r("code"));
				if (s != null && _funds.ContainsKey(r("fundid")))
				{
					_holdings.Add(new StockHolding
					{
						FundId = r("fundid"), Security = s, Balance = (long)MarketData.Dec(r("stkbal")), Available = (long)MarketData.Dec(r("stkavl")), CostPrice = MarketData.Dec(r("costprice"))
					});
				}
			}
		}

		public static string MarketOf(string marketId) => marketId == "1" ? "SH" : marketId == "2" ? "SZ" : "";

		public static long LotOf(decimal quantity) => (long)(Math.Floor(quantity / Lot) * Lot);

		// Runs read under the state's lock (Fund, Holding hand out the live records).
		public T Read<T>(Func<T> read)
		{
			lock (_lock)
			{
				return read();
			}
		}

		public StockFundState Fund(string fundId)
		{
			lock (_lock)
			{
				StockFundState f;
				if (!_funds.TryGetValue(fundId ?? "", out f))
				{
					throw new TradeError(1003, "资金账号不存在");
				}
				return f;
			}
		}

		public List<StockHolding> Holdings(string fundId) => Read(() => _holdings.Where(h => h.FundId == fundId).ToList());

		public StockHolding Holding(string fundId, Security s) => Read(() => _holdings.FirstOrDefault(h => h.FundId == fundId && h.Security == s));

		public List<StockOrderState> Orders(string fundId) => Read(() => _orders.Where(o => o.FundId == fundId).ToList());

		public List<StockDealState> Deals(string fundId) => Read(() => _deals.Where(d => d.Order.FundId == fundId).ToList());

		public decimal LastPrice(Security s) => _server.Data.QuoteOf(s).Last;

		public decimal StockValue(string fundId) => Holdings(fundId).Sum(h => h.Balance * LastPrice(h.Security));

		// A security the counter trades: a stock or fund of SH / SZ with a price today.
		public Security Tradable(string marketId, string code)
		{
			Security s = _server.Data.Find(MarketOf(marketId), code ?? "");
			if (s == null || !s.IsStock)
			{
				throw new TradeError(3001, "证券代码" + code + "不存在");
			}
			if (s.IsIndex)
			{
				throw new TradeError(3002, s.Name + "是指数，不能交易");
			}
			if (LastPrice(s) <= 0)
			{
				throw new TradeError(3003, s.Name + "停牌，不能交易");
			}
			return s;
		}

		// Buyable, sellable, financed-buyable and short-sellable quantities at a price.
		public (long Buy, long Sell, long FinanceBuy, long ShortSell) MaxQuantities(string fundId, Security s, decimal price)
		{
			lock (_lock)
			{
				StockFundState f = Fund(fundId);
				StockHolding h = Holding(fundId, s);
				decimal credit = f.IsCredit ? Math.Min(f.CreditAvl(Holdings(fundId)), f.MarginAvl) : 0;
				return price <= 0 ? (0, h?.Available ?? 0, 0, 0) : (LotOf(f.FundAvl / price), h?.Available ?? 0, LotOf(credit / price), LotOf(credit / price));
			}
		}

		// Places a limit order; a refusal is pushed as the rejected order report and thrown as the answer's error.
		public StockOrderState Place(string fundId, string marketId, string code, string bsFlag, string creditType, decimal price, decimal quantity,
			int strategyNo, int tradeNo, string inOrdersno, string remark, string priceType)
		{
			StockOrderState o = new StockOrderState
			{
				FundId = fundId, MarketId = marketId, Code = code, InOrdersno = inOrdersno, BsFlag = bsFlag, CreditType = creditType.Length == 0 ? "0" : creditType,
				Price = price, Quantity = (long)quantity, StrategyNo = strategyNo, TradeNo = tradeNo, Remark = remark, PriceType = priceType, Ordersno = "0", Time = Now()
			};
			lock (_lock)
			{
				StockFundState f;
				try
				{
					f = Fund(fundId);
					o.CustId = f.CustId;
					o.Security = Tradable(marketId, code);
					Check(f, o, quantity);
				}
				catch (TradeError e)
				{
					PushOrder(o, e);
					throw;
				}
				Freeze(f, o, 1);
				o.Ordersno = (++_lastOrder).ToString();
				_orders.Add(o);
				PushOrder(o, null);
				decimal last = LastPrice(o.Security);
				if (o.IsBuy ? o.Price >= last : o.Price <= last)
				{
					Fill(f, o);
				}
				return o;
			}
		}

		// Cancels a resting order of the fund; the cancel is pushed as the cancel report and a cancel deal.
		public StockOrderState Cancel(string fundId, string ordersno)
		{
			lock (_lock)
			{
				StockOrderState o = _orders.FirstOrDefault(x => x.FundId == fundId && x.Ordersno == ordersno);
				TradeError error = o == null ? new TradeError(3020, "委托" + ordersno + "不存在")
					: o.Status == 2 ? new TradeError(3021, "委托" + ordersno + "已成交，不能撤单")
					: o.Status == 6 ? new TradeError(3022, "委托" + ordersno + "已撤单") : null;
				Push(5, null, Fields(o, "strFundid", fundId, "strOrdersno", ordersno, "nErrorCode", error?.Code ?? 0, "strErrMsg", error?.Message ?? "", "strTime", Now()));
				if (error != null)
				{
					throw error;
				}
				Freeze(_funds[fundId], o, -1);
				o.CancelQty = o.Quantity - o.MatchQty;
				o.Status = 6;
				AddDeal(o, 1, 0, o.CancelQty);
				return o;
			}
		}

		private void Check(StockFundState f, StockOrderState o, decimal quantity)
		{
			Quote q = _server.Data.QuoteOf(o.Security);
			StockHolding h = Holding(o.FundId, o.Security);
			if (o.BsFlag != "B" && o.BsFlag != "S" || o.CreditType != "0" && o.CreditType != "1" && o.CreditType != "2")
			{
				throw new TradeError(3004, "买卖方向或信用类型错误");
			}
			if (o.PriceType.Length > 0 && o.PriceType != "0")
			{
				throw new TradeError(3015, "只支持限价委托");
			}
			if (o.CreditType != "0" && !f.IsCredit)
			{
				throw new TradeError(3008, "普通账户不能进行融资融券交易");
			}
			if (o.Price <= 0 || decimal.Round(o.Price, o.Security.Digits) != o.Price)
			{
				throw new TradeError(3005, "委托价格错误");
			}
			if (q.HighLimit > 0 && o.Price > q.HighLimit || q.LowLimit > 0 && o.Price < q.LowLimit)
			{
				throw new TradeError(3005, "委托价格超出涨跌停范围");
			}
			if (quantity <= 0 || quantity != decimal.Truncate(quantity))
			{
				throw new TradeError(3006, "委托数量错误");
			}
			if (o.Quantity > MaxOrderQuantity)
			{
				throw new TradeError(3006, "委托数量超过单笔最大委托数量" + MaxOrderQuantity);
			}
			// Sells may carry the odd lot of the holding; everything else goes in whole lots.
			bool plainSell = !o.IsBuy && o.CreditType != "2";
			if (o.Quantity % Lot != 0 && (!plainSell || h == null || o.Quantity % Lot != h.Available % Lot))
			{
				throw new TradeError(3007, "委托数量必须是" + Lot + "的整数倍");
			}
			decimal credit = f.IsCredit ? Math.Min(f.CreditAvl(Holdings(f.FundId)), f.MarginAvl) : 0;
			if (o.IsBuy && o.CreditType != "1" && o.Amount > f.FundAvl)
			{
				throw new TradeError(3010, "可用资金不足");
			}
			if (plainSell && (h == null || o.Quantity > h.Available))
			{
				throw new TradeError(3011, "可用股份不足");
			}
			if ((o.IsBuy && o.CreditType == "1" || !o.IsBuy && o.CreditType == "2") && o.Amount > credit)
			{
				throw new TradeError(3012, "融资融券可用额度不足");
			}
			if (!o.IsBuy && o.CreditType == "1" && f.FinanceDebt <= 0)
			{
				throw new TradeError(3013, "没有融资负债，不能卖券还款");
			}
			long pendingReturn = _orders.Where(x => x.FundId == o.FundId && x.Security == o.Security && x.Status == 0 && x.IsBuy && x.CreditType == "2").Sum(x => x.Quantity);
			if (o.IsBuy && o.CreditType == "2" && (h == null || o.Quantity > h.ShortQty - pendingReturn))
			{
				throw new TradeError(3014, "融券负债不足，不能买券还券");
			}
		}

		// Holds (sign 1) or releases (sign -1) what a resting order needs: cash for buys paid in cash, shares for sells of
		// holdings, credit for financed buys and short sells.
		private void Freeze(StockFundState f, StockOrderState o, int sign)
		{
			decimal amount = (o.Quantity - o.MatchQty) * o.Price * sign;
			if (o.IsBuy && o.CreditType != "1")
			{
				f.FundAvl -= amount;
				f.Frozen += amount;
			}
			else if (o.IsBuy || o.CreditType == "2")
			{
				f.CreditFrozen += amount;
				f.MarginAvl -= amount;
			}
			else
			{
				HoldingOf(o).Available -= (o.Quantity - o.MatchQty) * sign;
			}
		}

		private void Fill(StockFundState f, StockOrderState o)
		{
			Freeze(f, o, -1);
			long qty = o.Quantity - o.MatchQty;
			decimal amount = qty * o.Price;
			StockHolding h = HoldingOf(o);
			if (o.IsBuy && o.CreditType == "2")
			{
				decimal released = h.ShortQty == 0 ? 0 : h.ShortAmount * qty / h.ShortQty;
				h.ShortQty -= qty;
				h.ShortAmount -= released;
				f.FundAvl -= amount;
				f.MarginAvl += released;
			}
			else if (o.IsBuy)
			{
				h.CostPrice = (h.CostPrice * h.Balance + amount) / (h.Balance + qty);
				h.Balance += qty;
				h.Available += o.Security.T0 ? qty : 0;
				if (o.CreditType == "1")
				{
					f.FinanceDebt += amount;
					f.MarginAvl -= amount;
				}
				else
				{
					f.FundAvl -= amount;
				}
			}
			else if (o.CreditType == "2")
			{
				h.ShortQty += qty;
				h.ShortAmount += amount;
				f.MarginAvl -= amount;
			}
			else
			{
				h.Balance -= qty;
				h.Available -= qty;
				decimal repaid = f.IsCredit ? Math.Min(amount, f.FinanceDebt) : 0;
				f.FinanceDebt -= repaid;
				f.MarginAvl += repaid;
				f.FundAvl += amount - repaid;
			}
			o.MatchQty += qty;
			o.Status = 2;
			AddDeal(o, 0, o.Price, qty);
		}

		private StockHolding HoldingOf(StockOrderState o)
		{
			StockHolding h = Holding(o.FundId, o.Security);
			if (h == null)
			{
				_holdings.Add(h = new StockHolding { FundId = o.FundId, Security = o.Security });
			}
			return h;
		}

		private void AddDeal(StockOrderState o, int matchType, decimal price, long qty)
		{
			StockDealState d = new StockDealState { Order = o, Matchno = (++_lastMatch).ToString(), Time = Now(), MatchType = matchType, Price = price, Quantity = qty };
			_deals.Add(d);
			Push(3, null, Fields(o, "strMatchno", d.Matchno, "nMatchType", matchType, "dMatchPrice", price, "nMatchQty", qty, "dMatchAmt", price * qty, "strMatchTime", d.Time));
		}

		private void PushOrder(StockOrderState o, TradeError error)
		{
			Push(2, error == null ? 1 : 2, Fields(o, "nErrorCode", error?.Code ?? 0, "strErrMsg", error?.Message ?? "", "strOrderTime", o.Time));
		}

		// The order's keys, then the given ones.
		private static Dictionary<string, object> Fields(StockOrderState o, params object[] pairs)
		{
			Dictionary<string, object> fields = new Dictionary<string, object> { { "nCounterType", 1 }, { "strStrategyType", "Normal" } };
			if (o != null)
			{
				Security s = o.Security;
				fields["strFundid"] = o.FundId;
				fields["strCustid"] = o.CustId ?? "";
				fields["nStrategyno"] = o.StrategyNo;
				fields["nTradeno"] = o.TradeNo;
				fields["strOrdersno"] = o.Ordersno;
				fields["strInOrdersno"] = o.InOrdersno;
				fields["strMarket"] = o.MarketId;
				fields["strStkCode"] = o.Code;
				fields["strStkName"] = s?.Name ?? o.Code;
				fields["strBsflag"] = o.BsFlag;
				fields["strCreditType"] = o.CreditType;
				fields["dOrderPrice"] = o.Price;
				fields["nOrderQty"] = o.Quantity;
			}
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				fields[(string)pairs[i]] = pairs[i + 1];
			}
			return fields;
		}

		private void Push(int interfaceNo, int? msgType, Dictionary<string, object> fields)
		{
			Dictionary<string, object> message = new Dictionary<string, object> { { "nInterfaceNo", interfaceNo } };
			if (msgType.HasValue)
			{
				message["nMsgType"] = msgType.Value;
			}
			message["strMsg"] = JsonConvert.SerializeObject(fields);
			_server.PushToAll(0, "", "", 1, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
		}

		private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	}
}
