// Stand-in for the trade gateway's futures functions: the gateway logs the fund's futures account (accounts.csv
// futuresinvestor) in to the futures front and answers over the feed, market 0 service 3, one push per record: a
// CThostFtdcMessageHead and the record, or a CThostFtdcRspInfoField (ErrorID 0 when a query has no records).
// Errors of the call itself (no account on the connection, futures account not logged in) are the gateway's reply.
// The arbitrage functions keep the requests only: the stand-in does not watch their triggers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Quant.UnifiedApi.GlobalApi;
using static Quant.Stubs.GatewayService;

namespace Quant.Stubs
{
	public class GatewayFutures
	{
		private class Arbitrage
		{
			public int StrategyNo, SubStrategyNo, StTradeNo, StParamID, FuturesBsNum, SpotBsNum;
			public string FundID, SpotMarket, SpotIndex, BasketID, SpotBsFlag, FuturesContract, FuturesBsFlag, FuturesOffsetFlag;
		}

		private readonly object _lock = new object();
		private readonly StubServer _server;
		// Fund id -> the futures investor logged in to the front for it.
		private readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
		private readonly List<Arbitrage> _arbitrages = new List<Arbitrage>();

		public GatewayFutures(StubServer server)
		{
			_server = server;
			var f = server.Gateway.Functions;
			f["830810"] = Order;
			f["830811"] = Login;
			f["830813"] = Logout;
			f["830819"] = QueryFund;
			f["830834"] = QueryPosition;
			f["830838"] = ArbitrageOrder;
			f["830839"] = p => Arbitrages(p, "futuresfundid", "spotfundid").Select(a => Row(a, "futuresfundid", a.FundID, "spotfundid", a.FundID, "spotindex", a.SpotIndex,
				"futurescontract", a.FuturesContract, "futuresbsnum", a.FuturesBsNum, "spotbsnum", a.SpotBsNum, "status", "等待触发")).ToList();
			f["830840"] = p => Arbitrages(p, "spotfundid").Select(a => Row(a, "spotfundid", a.FundID, "spotmarket", a.SpotMarket, "spotindex", a.SpotIndex,
				"basketid", a.BasketID, "bsflag", a.SpotBsFlag, "ordernum", a.SpotBsNum, "matchnum", 0, "status", "等待触发")).ToList();
			f["830841"] = p => Arbitrages(p, "futuresfundid").Select(a => Row(a, "futuresfundid", a.FundID, "futurescontract", a.FuturesContract,
				"bsflag", a.FuturesBsFlag, "offsetflag", a.FuturesOffsetFlag, "ordernum", a.FuturesBsNum, "matchnum", 0, "status", "等待触发")).ToList();
		}

		// 830811 登录期货前置: frontaddress (tcp@//host@port), targetid.
		private List<Dictionary<string, object>> Login(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			Answer(Int(p, "targetid"), target =>
			{
				string[] address = GatewayService.Get(p, "frontaddress").Replace("tcp@//", "").Split('@');
				if (address.Length != 2 || address[1] != _server.FuturesPort.ToString() || address[0] != "127.0.0.1" && address[0] != "localhost")
				{
					throw new TradeError(5001, "连接期货前置失败");
				}
				string investor = _server.Data.Accounts.FirstOrDefault(a => a.FundId == fund)?.FuturesInvestor;
				FuturesAccount account = _server.Futures.Accounts.FirstOrDefault(a => a.InvestorID == investor);
				if (account == null)
				{
					throw new TradeError(5002, "资金账号没有期货账户");
				}
				lock (_lock)
				{
					if (_logins.ContainsKey(fund))
					{
						throw new TradeError(5003, "期货账户已登录");
					}
					_server.Futures.Login(account.BrokerID, account.InvestorID, account.Password);
					_logins[fund] = investor;
				}
				Push(target, CThostFtdcMessageHead.RspUserLogin, new CThostFtdcRspUserLoginField
				{
					TradingDay = MarketData.Today.ToString(), LoginTime = DateTime.Now.ToString("HH:mm:ss"), BrokerID = account.BrokerID, UserID = investor
				}, true);
			});
			return new List<Dictionary<string, object>>();
		}

		// 830813 登出期货前置.
		private List<Dictionary<string, object>> Logout(Dictionary<string, string> p)
		{
			string investor;
			lock (_lock)
			{
				string fund = Fund(p);
				if (_logins.TryGetValue(fund, out investor))
				{
					_logins.Remove(fund);
				}
			}
			if (investor != null)
			{
				Push(Int(p, "targetid"), CThostFtdcMessageHead.UserLogout, new CThostFtdcUserLogoutField
				{
					BrokerID = _server.Futures.Accounts.First(a => a.InvestorID == investor).BrokerID, UserID = investor
				}, true);
			}
			return new List<Dictionary<string, object>>();
		}

		// 830819 查询期货资金: targetid.
		private List<Dictionary<string, object>> QueryFund(Dictionary<string, string> p)
		{
			string investor = Investor(Fund(p));
			Answer(Int(p, "targetid"), target =>
			{
				FuturesAccount a = _server.Futures.Account(investor);
				Push(target, CThostFtdcMessageHead.TradingAccount, new CThostFtdcTradingAccountField
				{
					BrokerID = a.BrokerID, AccountID = a.InvestorID, PreBalance = (double)a.PreBalance, Balance = (double)a.Balance, Available = (double)a.Available,
					CurrMargin = (double)a.CurrMargin, FrozenMargin = (double)a.FrozenMargin, CloseProfit = (double)a.CloseProfit
				}, true);
			});
			return new List<Dictionary<string, object>>();
		}

		// 830834 查询期货持仓: targetid.
		private List<Dictionary<string, object>> QueryPosition(Dictionary<string, string> p)
		{
			string investor = Investor(Fund(p));
			Answer(Int(p, "targetid"), target =>
			{
				List<CThostFtdcInvestorPositionField> records = _server.Futures.Positions(investor).Select(x => new CThostFtdcInvestorPositionField
				{
					InstrumentID = x.InstrumentID, ExchangeID = x.ExchangeID, InvestorID = investor, PosiDirection = x.IsLong ? '2' : '3', Position = x.Volume,
					PositionCost = (double)x.OpenCost, UseMargin = (double)x.Margin
				}).ToList();
				if (records.Count == 0)
				{
					throw new TradeError(0, "没有持仓");
				}
				for (int i = 0; i < records.Count; i++)
				{
					Push(target, CThostFtdcMessageHead.InvestorPosition, records[i], i == records.Count - 1);
				}
			});
			return new List<Dictionary<string, object>>();
		}

		// 830810 期货报单: targetid, investorid, instrumentid, direction (0 买 1 卖), comboffsetflag (0 开仓), limitprice,
		// volumetotaloriginal, orderpricetype (2 限价), requestid; the strategy keys are not kept.
		private List<Dictionary<string, object>> Order(Dictionary<string, string> p)
		{
			string investor = Investor(Fund(p));
			Answer(Int(p, "targetid"), target =>
			{
				string requested = GatewayService.Get(p, "investorid");
				if (requested.Length > 0 && requested != investor)
				{
					throw new TradeError(5005, "投资者代码不符");
				}
				// Only orderpricetype "2", CTP's limit-price type, is accepted here. CTP also
				// defines other price types, such as any price ('1'), which this stub refuses with
				// error 5006.
				if (GatewayService.Get(p, "orderpricetype") != "2")
				{
					throw new TradeError(5006, "只支持限价报单");
				}
				FuturesOrder o = _server.Futures.InsertOrder(investor, GatewayService.Get(p, "instrumentid"), GatewayService.Get(p, "direction") == "0",
					GatewayService.Get(p, "comboffsetflag").StartsWith("0"), Dec(p, "limitprice"), (int)Dec(p, "volumetotaloriginal"), GatewayService.Get(p, "requestid"));
				// The stub counts a request as opening only when comboffsetflag starts with "0",
				// and it answers "0" for open and "1" for every other order. CTP itself separates
				// close today ('3') and close yesterday ('4') from a plain close ('1'), and this
				// stub folds them all into "1".
				Push(target, CThostFtdcMessageHead.Order, new CThostFtdcOrderField
				{
					InvestorID = investor, InstrumentID = o.InstrumentID, Direction = o.IsBuy ? '0' : '1', CombOffsetFlag = o.IsOpen ? "0" : "1", LimitPrice = (double)o.Price,
					VolumeTotalOriginal = o.Volume, OrderSysID = o.OrderSysID, VolumeTraded = o.Traded,
					OrderStatus = o.Status == FuturesOrderStatus.Filled ? '0' : o.Status == FuturesOrderStatus.Resting ? '3' : '5',
					StatusMsg = o.Status == FuturesOrderStatus.Filled ? "全部成交" : o.Status == FuturesOrderStatus.Resting ? "未成交" : "已撤单",
					InsertTime = string.Format("{0:00}:{1:00}:{2:00}", o.InsertTime / 10000, o.InsertTime / 100 % 100, o.InsertTime % 100)
				}, true);
			});
			return new List<Dictionary<string, object>>();
		}

		// 830838 期现套利委托: targetID, strategyno, substrategyno, stparamid, fundid, spotmarket, spotindex, futurescontract,
		// basketid, futuresbsflag, futuresoffsetflag, futuresbsnum, spotbsflag, spotbsnum; kept with a new sttradeno.
		private List<Dictionary<string, object>> ArbitrageOrder(Dictionary<string, string> p)
		{
			string fund = GatewayService.Get(p, "fundid");
			Investor(fund);
			Answer(Int(p, "targetID"), target =>
			{
				Arbitrage a = new Arbitrage
				{
					StrategyNo = Int(p, "strategyno"), SubStrategyNo = Int(p, "substrategyno"), StParamID = Int(p, "stparamid"), FundID = fund,
					SpotMarket = GatewayService.Get(p, "spotmarket"), SpotIndex = GatewayService.Get(p, "spotindex"), BasketID = GatewayService.Get(p, "basketid"),
					SpotBsFlag = GatewayService.Get(p, "spotbsflag"), SpotBsNum = Int(p, "spotbsnum"), FuturesContract = GatewayService.Get(p, "futurescontract"),
					FuturesBsFlag = GatewayService.Get(p, "futuresbsflag"), FuturesOffsetFlag = GatewayService.Get(p, "futuresoffsetflag"), FuturesBsNum = Int(p, "futuresbsnum")
				};
				if (_server.Futures.Instrument(a.FuturesContract) == null)
				{
					throw new TradeError(5007, "合约" + a.FuturesContract + "不存在");
				}
				if (!_server.Data.Securities.Any(s => s.Code == a.SpotIndex))
				{
					throw new TradeError(5008, "指数" + a.SpotIndex + "不存在");
				}
				lock (_lock)
				{
					a.StTradeNo = _arbitrages.Count + 1;
					_arbitrages.Add(a);
				}
				Push(target, CThostFtdcMessageHead.ArbitrageOrder, new CThostFtdcArbitrageOrderField
				{
					StrategyNo = a.StrategyNo, SubStrategyNo = a.SubStrategyNo, StTradeNo = a.StTradeNo, StParamID = a.StParamID, FundID = fund,
					SpotIndex = a.SpotIndex, FuturesContract = a.FuturesContract, StatusMsg = "已受理，等待触发"
				}, true);
			});
			return new List<Dictionary<string, object>>();
		}

		// 830839-830841: the kept arbitrage requests matching strategyno, substrategyno, sttradeno, stparamid and the fund keys (0 or empty = any).
		private List<Arbitrage> Arbitrages(Dictionary<string, string> p, params string[] fundKeys)
		{
			lock (_lock)
			{
				return _arbitrages.Where(a => Match(p, "strategyno", a.StrategyNo) && Match(p, "substrategyno", a.SubStrategyNo) && Match(p, "sttradeno", a.StTradeNo)
					&& Match(p, "stparamid", a.StParamID) && fundKeys.All(k => GatewayService.Get(p, k).Length == 0 || GatewayService.Get(p, k) == a.FundID)).ToList();
			}
		}

		private static bool Match(Dictionary<string, string> p, string key, int value)
		{
			return Int(p, key) == 0 || Int(p, key) == value;
		}

		private static Dictionary<string, object> Row(Arbitrage a, params object[] pairs)
		{
			Dictionary<string, object> row = new Dictionary<string, object>
			{
				{ "strategyno", a.StrategyNo }, { "substrategyno", a.SubStrategyNo }, { "sttradeno", a.StTradeNo }, { "stparamid", a.StParamID }
			};
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				row[(string)pairs[i]] = pairs[i + 1];
			}
			return row;
		}

		// The fund logged in on the caller's connection (or passed with the call).
		private static string Fund(Dictionary<string, string> p)
		{
			string fund = GatewayService.Get(p, "loginaccount");
			if (fund.Length == 0)
			{
				throw new TradeError(2054, "资金账号未登录");
			}
			return fund;
		}

		private string Investor(string fund)
		{
			lock (_lock)
			{
				string investor;
				if (!_logins.TryGetValue(fund, out investor))
				{
					throw new TradeError(5004, "期货账户未登录");
				}
				return investor;
			}
		}

		// Runs the work of an accepted call; its refusal is pushed as the answer's error.
		private void Answer(int target, Action<int> work)
		{
			try
			{
				work(target);
			}
			catch (TradeError e)
			{
				Push(target, CThostFtdcMessageHead.RspInfo, new CThostFtdcRspInfoField { ErrorID = e.Code, ErrorMsg = e.Message }, true);
			}
		}

		private void Push<T>(int target, int type, T record, bool isLast) where T : struct
		{
			CThostFtdcMessageHead head = new CThostFtdcMessageHead { TargetID = target, MessageType = type, IsLast = isLast ? 1 : 0 };
			_server.PushToAll(0, "", "", 3, Wire.Bytes(head).Concat(Wire.Bytes(record)).ToArray());
		}
	}
}
