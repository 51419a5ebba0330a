// Stand-in for the CTP futures front that stubs/CTP's TraderApi talks to (frames and ops described in stubs/CTP/TraderApi.cs),
// answering from FuturesState and pushing each order change and trade to the sessions logged in as its investor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using CTP;
using Newtonsoft.Json;

namespace Quant.Stubs
{
	public class FuturesFront
	{
		private class Session
		{
			public readonly object WriteLock = new object();
			public Stream Stream;
			public int Id;
			public string BrokerID, InvestorID, Authenticated;
		}

		private readonly FuturesState _state;
		private readonly object _lock = new object();
		private readonly List<Session> _sessions = new List<Session>();
		private int _lastSession;

		public FuturesFront(FuturesState state)
		{
			_state = state;
			// The first order return for an accepted order already reads NoTradeQueueing, and
			// AllTraded follows at once when it fills, whereas a CTP front first returns the order
			// with status Unknown before the exchange acknowledges it.
			state.OrderChanged += o => Push(o.InvestorID, "rtn_order", Order(o));
			state.Traded += t => Push(t.InvestorID, "rtn_trade", Trade(t));
		}

		public void Serve(TcpClient client)
		{
			Session session = new Session { Stream = client.GetStream() };
			lock (_lock)
			{
				session.Id = ++_lastSession;
				_sessions.Add(session);
			}
			try
			{
				byte[] body;
				while ((body = Wire.ReadFrame(session.Stream)) != null)
				{
					WireReader r = new WireReader(body);
					string op = r.Str();
					int requestId = r.I32();
					try
					{
						List<object> records = Handle(session, op, r.Str());
						for (int i = 0; i < Math.Max(1, records.Count); i++)
						{
							Send(session, op, requestId, i >= records.Count - 1, 0, "", records.Count > 0 ? records[i] : null);
						}
					}
					catch (Exception ex)
					{
						TradeError error = ex as TradeError ?? new TradeError(1, "请求错误：" + ex.Message);
						Send(session, op, requestId, true, error.Code, error.Message, null);
					}
				}
			}
			finally
			{
				lock (_lock)
				{
					_sessions.Remove(session);
				}
			}
		}

		private List<object> Handle(Session session, string op, string json)
		{
			if (op == "authenticate")
			{
				ReqAuthenticateField f = Parse<ReqAuthenticateField>(json);
				_state.Authenticate(f.BrokerID, f.UserID, f.AuthCode);
				session.Authenticated = f.UserID;
				return One(new RspAuthenticateField { BrokerID = f.BrokerID, UserID = f.UserID, UserProductInfo = f.UserProductInfo });
			}
			if (op == "login")
			{
				ReqUserLoginField f = Parse<ReqUserLoginField>(json);
				FuturesAccount account = _state.Login(f.BrokerID, f.UserID, f.Password);
				if (!string.IsNullOrEmpty(account.AuthCode) && session.Authenticated != f.UserID)
				{
					throw new TradeError(4, "客户端未认证");
				}
				session.BrokerID = account.BrokerID;
				session.InvestorID = account.InvestorID;
				return One(new RspUserLoginField { BrokerID = account.BrokerID, UserID = account.InvestorID, TradingDay = MarketData.Today.ToString(), SessionID = session.Id });
			}
			string investor = session.InvestorID ?? throw new TradeError(2, "未登录");
			QryField query = Parse<QryField>(json);
			switch (op)
			{
				case "logout":
					session.InvestorID = null;
					return One(new UserLogoutField { BrokerID = session.BrokerID, UserID = investor });
				case "settlement_query":
					return One(new SettlementInfoField { BrokerID = session.BrokerID, InvestorID = investor, TradingDay = MarketData.Today.ToString(), Content = _state.Settlement(investor) });
				case "settlement_confirm":
					return One(new SettlementInfoConfirmField { BrokerID = session.BrokerID, InvestorID = investor, ConfirmDate = _state.ConfirmSettlement(investor) });
				case "settlement_confirm_query":
				{
					string date = _state.Account(investor).ConfirmDate;
					return date.Length == 0 ? new List<object>() : One(new SettlementInfoConfirmField { BrokerID = session.BrokerID, InvestorID = investor, ConfirmDate = date });
				}
				case "order_insert":
				{
					InputOrderField f = Parse<InputOrderField>(json);
					_state.InsertOrder(investor, f.InstrumentID, f.Direction == Direction.Buy, f.Offset == OffsetFlag.Open, (decimal)f.LimitPrice, f.Volume, f.OrderRef, session.Id);
					return One(f);
				}
				case "order_action":
				{
					InputOrderActionField f = Parse<InputOrderActionField>(json);
					_state.CancelOrder(investor, f.OrderSysID);
					return One(f);
				}
				case "query_account":
				{
					FuturesAccount a = _state.Account(investor);
					return One(new TradingAccountField
					{
						BrokerID = a.BrokerID, AccountID = a.InvestorID, PreBalance = (double)a.PreBalance, Balance = (double)a.Balance, Available = (double)a.Available,
						CurrMargin = (double)a.CurrMargin, FrozenMargin = (double)a.FrozenMargin, CloseProfit = (double)a.CloseProfit
					});
				}
				case "query_order":
					return _state.Orders(investor).Select(o => (object)Order(o)).ToList();
				case "query_trade":
					return _state.Trades(investor).Select(t => (object)Trade(t)).ToList();
				case "query_position":
					return _state.Positions(investor, query.InstrumentID).Select(p => (object)new InvestorPositionField
					{
						InvestorID = investor, InstrumentID = p.InstrumentID, ExchangeID = p.ExchangeID, PosiDirection = p.IsLong ? PosiDirection.Long : PosiDirection.Short,
						Position = p.Volume, OpenCost = (double)p.OpenCost, UseMargin = (double)p.Margin
					}).ToList();
				case "query_position_detail":
					return _state.PositionDetails(investor, query.InstrumentID).Select(d => (object)new InvestorPositionDetailField
					{
						InvestorID = investor, InstrumentID = d.InstrumentID, ExchangeID = d.ExchangeID, TradeID = d.TradeID, OpenDate = d.OpenDate.ToString(),
						Direction = d.IsLong ? Direction.Buy : Direction.Sell, Volume = d.Volume, OpenPrice = (double)d.OpenPrice, Margin = (double)d.Margin
					}).ToList();
				case "query_instrument":
					return _state.Instruments.Where(i => string.IsNullOrEmpty(query.InstrumentID) || i.InstrumentID == query.InstrumentID).Select(i => (object)new InstrumentField
					{
						InstrumentID = i.InstrumentID, ExchangeID = i.ExchangeID, InstrumentName = i.Name, VolumeMultiple = i.Multiplier, PriceTick = (double)i.PriceTick
					}).ToList();
				default:
					throw new TradeError(1, "不支持的请求" + op);
			}
		}

		private static List<object> One(object record)
		{
			return new List<object> { record };
		}

		private static T Parse<T>(string json) where T : new()
		{
			return json.Length == 0 ? new T() : JsonConvert.DeserializeObject<T>(json);
		}

		private static OrderField Order(FuturesOrder o)
		{
			// An order that FillPart has partly filled is still Resting, so it is reported as
			// NoTradeQueueing with 未成交, unlike a CTP front, which reports PartTradedQueueing for
			// it.
			OrderStatus status = o.Status == FuturesOrderStatus.Filled ? OrderStatus.AllTraded : o.Status == FuturesOrderStatus.Cancelled ? OrderStatus.Canceled : OrderStatus.NoTradeQueueing;
			return new OrderField
			{
				InvestorID = o.InvestorID, InstrumentID = o.InstrumentID, ExchangeID = o.ExchangeID, OrderRef = o.OrderRef, OrderLocalID = o.OrderLocalID, OrderSysID = o.OrderSysID,
				InsertDate = o.InsertDate.ToString(), InsertTime = Time(o.InsertTime), SessionID = o.SessionID, Volume = o.Volume, VolumeTraded = o.Traded,
				Direction = o.IsBuy ? Direction.Buy : Direction.Sell, Offset = o.IsOpen ? OffsetFlag.Open : OffsetFlag.Close, LimitPrice = (double)o.Price, Status = status,
				StatusMsg = status == OrderStatus.AllTraded ? "全部成交" : status == OrderStatus.Canceled ? "已撤单" : "未成交"
			};
		}

		private static TradeField Trade(FuturesTrade t)
		{
			return new TradeField
			{
				InvestorID = t.InvestorID, InstrumentID = t.InstrumentID, ExchangeID = t.ExchangeID, OrderRef = t.OrderRef, OrderLocalID = t.OrderLocalID, OrderSysID = t.OrderSysID,
				TradeID = t.TradeID, TradeDate = t.TradeDate.ToString(), TradeTime = Time(t.TradeTime), Direction = t.IsBuy ? Direction.Buy : Direction.Sell,
				Offset = t.IsOpen ? OffsetFlag.Open : OffsetFlag.Close, Price = (double)t.Price, Volume = t.Volume
			};
		}

		// HHmmss as HH:mm:ss.
		private static string Time(int t)
		{
			return string.Format("{0:D2}:{1:D2}:{2:D2}", t / 10000, t / 100 % 100, t % 100);
		}

		/// <summary>
		/// Returns go only to the sessions that are logged in as the investor when the change
		/// happens, and nothing is replayed at login. A CTP front, by contrast, resends the day's
		/// order and trade returns on the private stream to a client that subscribed to it with
		/// THOST_TERT_RESTART.
		/// </summary>
		private void Push(string investor, string op, object field)
		{
			List<Session> sessions;
			lock (_lock)
			{
				sessions = _sessions.Where(s => s.InvestorID == investor).ToList();
			}
			sessions.ForEach(s => Send(s, op, 0, true, 0, "", field));
		}

		private static void Send(Session session, string op, int requestId, bool isLast, int errorId, string errorMsg, object field)
		{
			string json = field == null ? "" : JsonConvert.SerializeObject(field);
			lock (session.WriteLock)
			{
				try
				{
					Wire.WriteFrame(session.Stream, new WireWriter().Str(op).I32(requestId).I32(isLast ? 1 : 0).I32(errorId).Str(errorMsg).Str(json));
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
				{
				}
			}
		}
	}
}
