// Stand-in for the trade gateway's finance functions: shareholder accounts, the margin available, custom settings per fund,
// and the "融易点" flows with their execution records. The fund is `fundid`, else the account logged in on the connection;
// market is the market id (1 SH, 2 SZ); times are yyyy-MM-dd HH:mm:ss.
//   830900 股东账号查询      market (空为全部) → fundid market secuid（沪 A+客户号，深 0+客户号）
//   830901 可用保证金查询    moneytype secuid market stkcode → fundid moneytype marginavl（StockState 中该账号的可用保证金）
//   830910 个性化设置保存    key value；830911 查询 key (空为全部) → key value；830912 删除 key
//   830920 融易点流程启动    strategyno creditflag amount (万元)，各单元 a b1 b2 c 的 {u}market {u}stkcode {u}credittype {u}pricelevel {u}amount
//                            （b2 缺省为 b1 的标的，c 缺省为 a 的标的）→ id tradenolist
//   830921 流程查询          strategyno id (0 为不限) → id fundid strategyno creditflag amount status (1 执行中、2 暂停、3 已完成、4 已终止)
//                            statustext progress tradenolist，各单元 {u}_tradeno {u}_market {u}_stkcode {u}_credittype {u}_pricelevel
//                            {u}_amount {u}_status；新的在前
//   830922 流程终止          strategyno id creditflag operatetype
//   830923 流程恢复          strategyno tradeno restoretype id step creditflag orderamt matchqty matchamt ... operatetype
//   830924 执行流水查询      strategyno id tradeno (0 为不限) begindate enddate (yyyyMMdd，0 为当天) pageindex pagesize (0 为全部)
//                            → id strategyno tradeno executeunit market stkcode bsflag credittype matchamt content time total；新的在前
// The stand-in trades nothing for a flow: each unit in turn (A buys, B1 buys, B2 sells B1's stock, C sells A's stock) is
// recorded as due, with the amount it should trade, and the flow pauses for the client's make-up order; a restore with the
// paused unit's trade number records what it matched and moves on to the next unit; after C the flow is finished.
// Every record is also pushed over the feed (market 0, service 1) as the 203 message of strategy type FixedFinance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using static Quant.Stubs.GatewayService;

namespace Quant.Stubs
{
	public class GatewayFinance
	{
		private class Unit
		{
			public string Name, MarketId, Code, BsFlag, CreditType, PriceLevel, Status = "未执行";
			public int TradeNo;
			public decimal Amount, MatchAmount;
		}

		private class Flow
		{
			public int Id, StrategyNo, Step;
			public string FundId, CreditFlag, Status = "2";
			public decimal Amount, Progress;
			public Unit[] Units;

			public bool IsEnd => Status == "3" || Status == "4";
		}

		private class Record
		{
			public int FlowId, StrategyNo, TradeNo, Date;
			public string FundId, Unit = "", MarketId = "", Code = "", BsFlag = "", CreditType = "", Content, Time;
			public decimal MatchAmount;
		}

		private static readonly string[] UnitNames = { "a", "b1", "b2", "c" };

		private readonly object _lock = new object();
		private readonly StubServer _server;
		private readonly Dictionary<string, Dictionary<string, string>> _settings = new Dictionary<string, Dictionary<string, string>>();
		private readonly List<Flow> _flows = new List<Flow>();
		private readonly List<Record> _records = new List<Record>();
		private int _lastTradeNo = 5000;

		public GatewayFinance(StubServer server)
		{
			_server = server;
			var f = server.Gateway.Functions;
			f["830900"] = p => new[] { "1", "2" }.Where(m => Get(p, "market").Length == 0 || Get(p, "market") == m)
				.Select(m => Row("fundid", Fund(p), "market", m, "secuid", SecuId(Fund(p), m))).ToList();
			f["830901"] = QueryMargin;
			f["830910"] = p => Settings(p, s => s[Key(p)] = Get(p, "value"), false);
			f["830911"] = p => Settings(p, s => { }, true);
			f["830912"] = p => Settings(p, s => s.Remove(Key(p)), false);
			f["830920"] = Start;
			f["830921"] = p => Flows(p).Select(FlowRow).ToList();
			f["830922"] = Stop;
			f["830923"] = Restore;
			f["830924"] = QueryRecords;
		}

		private string SecuId(string fund, string market)
		{
			Account a = _server.Data.Accounts.FirstOrDefault(x => x.FundId == fund);
			if (a == null)
			{
				throw new TradeError(1003, "资金账号不存在");
			}
			return (market == "1" ? "A" : "0") + a.CustId;
		}

		private List<Dictionary<string, object>> QueryMargin(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			if (Get(p, "secuid") != SecuId(fund, Get(p, "market")))
			{
				throw new TradeError(6001, "股东账号不符");
			}
			_server.Stock.Tradable(Get(p, "market"), Get(p, "stkcode"));
			return Rows(Row("fundid", fund, "moneytype", Get(p, "moneytype"), "marginavl", _server.Stock.Read(() => _server.Stock.Fund(fund).MarginAvl)));
		}

		// Changes the fund's settings under the lock; answers those matching key (empty = all) when asked to.
		private List<Dictionary<string, object>> Settings(Dictionary<string, string> p, Action<Dictionary<string, string>> change, bool answer)
		{
			string fund = Fund(p);
			lock (_lock)
			{
				Dictionary<string, string> settings;
				if (!_settings.TryGetValue(fund, out settings))
				{
					_settings[fund] = settings = new Dictionary<string, string>();
				}
				change(settings);
				return settings.Where(s => answer && (Get(p, "key").Length == 0 || s.Key == Get(p, "key"))).Select(s => Row("key", s.Key, "value", s.Value)).ToList();
			}
		}

		private static string Key(Dictionary<string, string> p)
		{
			if (Get(p, "key").Length == 0)
			{
				throw new TradeError(6002, "设置名不能为空");
			}
			return Get(p, "key");
		}

		private List<Dictionary<string, object>> Start(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			Flow flow = new Flow { FundId = fund, StrategyNo = Int(p, "strategyno"), CreditFlag = Get(p, "creditflag"), Amount = Dec(p, "amount") };
			if (flow.StrategyNo <= 0)
			{
				throw new TradeError(6003, "策略号无效");
			}
			if (flow.Amount <= 0)
			{
				throw new TradeError(6004, "单日目标可用资金无效");
			}
			bool isCredit = _server.Stock.Read(() => _server.Stock.Fund(fund).IsCredit);
			flow.Units = UnitNames.Select((u, i) =>
			{
				string source = u == "b2" ? "b1" : u == "c" ? "a" : u;
				string marketId = Get(p, u + "market").Length > 0 ? Get(p, u + "market") : Get(p, source + "market");
				string code = Get(p, u + "stkcode").Length > 0 ? Get(p, u + "stkcode") : Get(p, source + "stkcode");
				Security s = _server.Stock.Tradable(marketId, code);
				string creditType = Get(p, u + "credittype").Length > 0 ? Get(p, u + "credittype") : "0";
				if (creditType != "0" && !isCredit)
				{
					throw new TradeError(6005, "普通账户不能做信用交易");
				}
				return new Unit
				{
					Name = u.ToUpperInvariant(), MarketId = marketId, Code = s.Code, BsFlag = i < 2 ? "B" : "S", CreditType = creditType,
					PriceLevel = Get(p, u + "pricelevel"), Amount = Dec(p, u + "amount") > 0 ? Dec(p, u + "amount") : flow.Amount
				};
			}).ToArray();
			if (flow.Units[0].Code == flow.Units[1].Code && flow.Units[0].MarketId == flow.Units[1].MarketId)
			{
				throw new TradeError(6006, "A、B单元的标的不能相同");
			}
			lock (_lock)
			{
				Flow running = _flows.FirstOrDefault(x => x.FundId == fund && x.StrategyNo == flow.StrategyNo && !x.IsEnd);
				if (running != null)
				{
					throw new TradeError(6007, "已有未结束的流程" + running.Id);
				}
				flow.Id = _flows.Count + 1;
				foreach (Unit u in flow.Units)
				{
					u.TradeNo = ++_lastTradeNo;
				}
				_flows.Add(flow);
				Add(flow, null, string.Format("流程{0}启动，单日目标可用资金{1}万", flow.Id, flow.Amount));
				Due(flow);
			}
			return Rows(Row("id", flow.Id, "tradenolist", flow.Units.Select(u => u.TradeNo).ToArray()));
		}

		// The flow's current unit is due: recorded with the amount it should trade, and the flow pauses for a make-up order.
		private void Due(Flow flow)
		{
			Unit u = flow.Units[flow.Step];
			decimal amount = flow.Step == 2 ? flow.Units[1].MatchAmount : flow.Step == 3 ? flow.Units[0].MatchAmount : u.Amount * 10000;
			u.Status = "待补单";
			flow.Status = "2";
			Add(flow, u, string.Format("{0}单元{1}{2}待成交{3:F2}元，流程暂停，等待补单", u.Name, u.BsFlag == "B" ? "买入" : "卖出", u.Code, amount), amount);
		}

		private List<Dictionary<string, object>> Stop(Dictionary<string, string> p)
		{
			lock (_lock)
			{
				Flow flow = FindFlow(p);
				foreach (Unit u in flow.Units.Where(x => x.Status != "已完成"))
				{
					u.Status = "已终止";
				}
				flow.Status = "4";
				Add(flow, null, string.Format("流程{0}已终止", flow.Id));
			}
			return new List<Dictionary<string, object>>();
		}

		private List<Dictionary<string, object>> Restore(Dictionary<string, string> p)
		{
			lock (_lock)
			{
				Flow flow = FindFlow(p);
				Unit u = flow.Units[flow.Step];
				if (flow.Status != "2")
				{
					throw new TradeError(6008, "流程未暂停");
				}
				if (Int(p, "tradeno") != u.TradeNo)
				{
					throw new TradeError(6009, "交易号不是待补单的" + u.Name + "单元");
				}
				u.MatchAmount += Dec(p, "matchamt");
				u.Status = "已完成";
				flow.Status = "1";
				flow.Step++;
				flow.Progress = flow.Step * 100m / flow.Units.Length;
				Add(flow, u, string.Format("{0}单元补单成交{1}股，{2:F2}元，流程恢复", u.Name, Dec(p, "matchqty"), Dec(p, "matchamt")), Dec(p, "matchamt"));
				if (flow.Step < flow.Units.Length)
				{
					Due(flow);
				}
				else
				{
					flow.Status = "3";
					Add(flow, null, string.Format("流程{0}已完成", flow.Id));
				}
			}
			return new List<Dictionary<string, object>>();
		}

		private Flow FindFlow(Dictionary<string, string> p)
		{
			Flow flow = Flows(p).FirstOrDefault(x => x.Id == Int(p, "id"));
			if (flow == null || Int(p, "id") == 0)
			{
				throw new TradeError(6010, "流程" + Get(p, "id") + "不存在");
			}
			if (flow.IsEnd)
			{
				throw new TradeError(6011, "流程" + flow.Id + "已结束");
			}
			return flow;
		}

		// The fund's flows matching strategyno and id (0 = any), newest first.
		private List<Flow> Flows(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			lock (_lock)
			{
				return _flows.Where(x => x.FundId == fund && Match(p, "strategyno", x.StrategyNo) && Match(p, "id", x.Id)).Reverse().ToList();
			}
		}

		private Dictionary<string, object> FlowRow(Flow flow)
		{
			lock (_lock)
			{
				Dictionary<string, object> row = Row("id", flow.Id, "fundid", flow.FundId, "strategyno", flow.StrategyNo, "creditflag", flow.CreditFlag,
					"amount", flow.Amount, "status", flow.Status, "statustext", StatusText(flow), "progress", flow.Progress,
					"tradenolist", flow.Units.Select(u => u.TradeNo).ToArray());
				for (int i = 0; i < UnitNames.Length; i++)
				{
					Unit u = flow.Units[i];
					string n = UnitNames[i] + "_";
					row[n + "tradeno"] = u.TradeNo;
					row[n + "market"] = u.MarketId;
					row[n + "stkcode"] = u.Code;
					row[n + "credittype"] = u.CreditType;
					row[n + "pricelevel"] = u.PriceLevel;
					row[n + "amount"] = u.Amount;
					row[n + "status"] = u.Status;
				}
				return row;
			}
		}

		private static string StatusText(Flow flow)
		{
			switch (flow.Status)
			{
				case "1":
					return "执行中";
				case "2":
					return flow.Units[flow.Step].Name + "单元暂停，等待补单";
				case "3":
					return "已完成";
				default:
					return "已终止";
			}
		}

		private List<Dictionary<string, object>> QueryRecords(Dictionary<string, string> p)
		{
			string fund = Fund(p);
			List<Record> records;
			int begin = Int(p, "begindate") > 0 ? Int(p, "begindate") : MarketData.Today, end = Int(p, "enddate") > 0 ? Int(p, "enddate") : MarketData.Today;
			lock (_lock)
			{
				records = _records.Where(r => r.FundId == fund && Match(p, "strategyno", r.StrategyNo) && Match(p, "id", r.FlowId) && Match(p, "tradeno", r.TradeNo)
					&& r.Date >= begin && r.Date <= end).Reverse().ToList();
			}
			int size = Int(p, "pagesize");
			IEnumerable<Record> page = size > 0 ? records.Skip(Int(p, "pageindex") * size).Take(size) : records;
			return page.Select(r => Row("id", r.FlowId, "strategyno", r.StrategyNo, "tradeno", r.TradeNo, "executeunit", r.Unit, "market", r.MarketId, "stkcode", r.Code,
				"bsflag", r.BsFlag, "credittype", r.CreditType, "matchamt", r.MatchAmount, "content", r.Content, "time", r.Time, "total", records.Count)).ToList();
		}

		// Keeps a record (under the lock) and pushes it as the 203 FixedFinance message; nStrategyno is the last key of its details.
		private void Add(Flow flow, Unit u, string content, decimal matchAmount = 0)
		{
			Record r = new Record
			{
				FlowId = flow.Id, FundId = flow.FundId, StrategyNo = flow.StrategyNo, TradeNo = u?.TradeNo ?? 0, Unit = u?.Name ?? "", MarketId = u?.MarketId ?? "",
				Code = u?.Code ?? "", BsFlag = u?.BsFlag ?? "", CreditType = u?.CreditType ?? "", MatchAmount = matchAmount, Content = content,
				Date = MarketData.Today, Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
			};
			_records.Add(r);
			Dictionary<string, object> fields = new Dictionary<string, object>
			{
				{ "nCounterType", 1 }, { "strStrategyType", "FixedFinance" }, { "strFundid", r.FundId }, { "nTradeno", r.TradeNo }, { "strExecuteUnit", r.Unit },
				{ "strMarket", r.MarketId }, { "strStkCode", r.Code }, { "strBsflag", r.BsFlag }, { "strCreditType", r.CreditType }, { "dMatchAmt", r.MatchAmount },
				{ "strContent", r.Content }, { "strTime", r.Time }, { "nStrategyno", r.StrategyNo }
			};
			string message = JsonConvert.SerializeObject(new Dictionary<string, object> { { "nInterfaceNo", 203 }, { "strMsg", JsonConvert.SerializeObject(fields) } });
			_server.PushToAll(0, "", "", 1, Encoding.UTF8.GetBytes(message));
		}

		// A filter key: absent or 0 matches every value.
		private static bool Match(Dictionary<string, string> p, string key, int value)
		{
			return Int(p, key) == 0 || Int(p, key) == value;
		}

	}
}
