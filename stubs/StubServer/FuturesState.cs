// Stand-in for the futures broker and exchange behind the CTP front and the gateway's futures functions:
// instruments, the futures accounts of futures.csv, their orders, trades and open positions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quant.Stubs
{
	public class FuturesInstrument
	{
		public string InstrumentID, ExchangeID, Name;
		public int Multiplier;
		public decimal PriceTick, MarginRate;
	}

	public class FuturesAccount
	{
		public string BrokerID, InvestorID, Password, AuthCode, Name, ConfirmDate = "";
		public decimal PreBalance, CloseProfit;
		// Worked out by FuturesState.Account: Balance = PreBalance + CloseProfit, Available = Balance - CurrMargin - FrozenMargin.
		public decimal CurrMargin, FrozenMargin, Balance, Available;

		public FuturesAccount Clone()
		{
			return (FuturesAccount)MemberwiseClone();
		}
	}

	public enum FuturesOrderStatus
	{
		Resting,
		Filled,
		Cancelled
	}

	public class FuturesOrder
	{
		public string OrderSysID, OrderLocalID, OrderRef, InvestorID, InstrumentID, ExchangeID;
		public int SessionID, Volume, Traded, InsertDate, InsertTime;
		public bool IsBuy, IsOpen;
		public decimal Price;
		public FuturesOrderStatus Status;

		public FuturesOrder Clone()
		{
			return (FuturesOrder)MemberwiseClone();
		}
	}

	public class FuturesTrade
	{
		public string TradeID, OrderSysID, OrderLocalID, OrderRef, InvestorID, InstrumentID, ExchangeID;
		public int Volume, TradeDate, TradeTime;
		public bool IsBuy, IsOpen;
		public decimal Price;

		public FuturesTrade Clone()
		{
			return (FuturesTrade)MemberwiseClone();
		}
	}

	/// <summary>
	/// One open lot: what an opening trade left after the closing trades took from it (first in, first out).
	/// </summary>
	public class FuturesPositionDetail
	{
		public string InvestorID, InstrumentID, ExchangeID, TradeID;
		public bool IsLong;
		public int OpenDate, Volume;
		public decimal OpenPrice, Margin;

		public FuturesPositionDetail Clone()
		{
			return (FuturesPositionDetail)MemberwiseClone();
		}
	}

	/// <summary>
	/// The lots of one instrument and side added up; OpenCost is the sum of open price x volume x multiplier.
	/// </summary>
	public class FuturesPosition
	{
		public string InvestorID, InstrumentID, ExchangeID;
		public bool IsLong;
		public int Volume;
		public decimal OpenCost, Margin;
	}

	/// <summary>
	/// The futures side of the stand-in server. A limit order fills at once at its price when it crosses the
	/// instrument's last price in MarketData (a buy at or above it, a sell at or below it), else it rests until
	/// cancelled. Refusals throw TradeError. Every read returns copies; the events get copies too, raised after
	/// the change, in order (the accepted order, then its trade, then the filled order).
	/// </summary>
	public class FuturesState
	{
		public const decimal DefaultMarginRate = 0.12m;

		private readonly object _lock = new object();
		private readonly MarketData _data;
		private readonly List<FuturesOrder> _orders = new List<FuturesOrder>();
		private readonly List<FuturesTrade> _trades = new List<FuturesTrade>();
		private readonly List<FuturesPositionDetail> _details = new List<FuturesPositionDetail>();
		private int _lastOrder, _lastTrade;

		/// <summary>
		/// The futures rows of securities.csv; the price tick is 10^-digits.
		/// </summary>
		public readonly List<FuturesInstrument> Instruments;

		/// <summary>
		/// The rows of futures.csv (balance as PreBalance); read funds through Account().
		/// </summary>
		public readonly List<FuturesAccount> Accounts = new List<FuturesAccount>();

		public event Action<FuturesOrder> OrderChanged;
		public event Action<FuturesTrade> Traded;

		public FuturesState(string dir, MarketData data)
		{
			_data = data;
			Instruments = data.Securities.Where(s => s.IsFutures).Select(s => new FuturesInstrument
			{
				InstrumentID = s.Code, ExchangeID = s.Market, Name = s.Name, Multiplier = s.Multiplier,
				PriceTick = 1m / (decimal)Math.Pow(10, s.Digits), MarginRate = DefaultMarginRate
			}).ToList();
			foreach (var r in MarketData.ReadCsv(dir, "futures.csv"))
			{
				Accounts.Add(new FuturesAccount
				{
					BrokerID = r("brokerid"), InvestorID = r("investor"), Password = r("password"), AuthCode = r("authcode"), Name = r("name"), PreBalance = MarketData.Dec(r("balance"))
				});
			}
		}

		public FuturesInstrument Instrument(string instrumentId)
		{
			return Instruments.FirstOrDefault(i => i.InstrumentID == instrumentId);
		}

		/// <summary>
		/// The account when broker, investor and password match; an empty broker id matches any.
		/// </summary>
		public FuturesAccount Login(string brokerId, string investorId, string password)
		{
			FuturesAccount a = Accounts.FirstOrDefault(x => x.InvestorID == investorId && x.Password == password && (string.IsNullOrEmpty(brokerId) || x.BrokerID == brokerId));
			if (a == null)
			{
				throw new TradeError(3, "投资者代码或密码错误");
			}
			return Account(investorId);
		}

		/// <summary>
		/// Passes when the investor exists and the auth code is the account's (or the account has none).
		/// </summary>
		public void Authenticate(string brokerId, string investorId, string authCode)
		{
			FuturesAccount a = Accounts.FirstOrDefault(x => x.InvestorID == investorId && (string.IsNullOrEmpty(brokerId) || x.BrokerID == brokerId));
			if (a == null || !string.IsNullOrEmpty(a.AuthCode) && a.AuthCode != authCode)
			{
				throw new TradeError(4, "客户端认证失败");
			}
		}

		/// <summary>
		/// A copy of the account with its margins, balance and available funds worked out; null when unknown.
		/// </summary>
		public FuturesAccount Account(string investorId)
		{
			lock (_lock)
			{
				FuturesAccount a = Accounts.FirstOrDefault(x => x.InvestorID == investorId)?.Clone();
				if (a != null)
				{
					a.CurrMargin = _details.Where(d => d.InvestorID == investorId).Sum(d => d.Margin);
					a.FrozenMargin = _orders.Where(o => o.InvestorID == investorId && o.IsOpen && o.Status == FuturesOrderStatus.Resting).Sum(o => MarginOf(o.InstrumentID, o.Price, o.Volume - o.Traded));
					a.Balance = a.PreBalance + a.CloseProfit;
					a.Available = a.Balance - a.CurrMargin - a.FrozenMargin;
				}
				return a;
			}
		}

		public string Settlement(string investorId)
		{
			FuturesAccount a = Known(investorId);
			return string.Format("交易结算单\n投资者代码：{0} {1}\n交易日：{2}\n上日结存：{3:F2}\n平仓盈亏：{4:F2}\n客户权益：{5:F2}\n保证金占用：{6:F2}\n可用资金：{7:F2}",
				a.InvestorID, a.Name, MarketData.Today, a.PreBalance, a.CloseProfit, a.Balance, a.CurrMargin, a.Available);
		}

		/// <summary>
		/// Records today's date as the account's settlement confirmation and returns it.
		/// </summary>
		public string ConfirmSettlement(string investorId)
		{
			Known(investorId);
			lock (_lock)
			{
				return Accounts.First(x => x.InvestorID == investorId).ConfirmDate = MarketData.Today.ToString();
			}
		}

		public List<FuturesOrder> Orders(string investorId)
		{
			lock (_lock)
			{
				return _orders.Where(o => o.InvestorID == investorId).Select(o => o.Clone()).ToList();
			}
		}

		public List<FuturesTrade> Trades(string investorId)
		{
			lock (_lock)
			{
				return _trades.Where(t => t.InvestorID == investorId).Select(t => t.Clone()).ToList();
			}
		}

		/// <summary>
		/// The open lots, oldest first; all instruments when instrumentId is null or empty.
		/// </summary>
		public List<FuturesPositionDetail> PositionDetails(string investorId, string instrumentId = null)
		{
			lock (_lock)
			{
				return _details.Where(d => d.InvestorID == investorId && (string.IsNullOrEmpty(instrumentId) || d.InstrumentID == instrumentId)).Select(d => d.Clone()).ToList();
			}
		}

		public List<FuturesPosition> Positions(string investorId, string instrumentId = null)
		{
			return PositionDetails(investorId, instrumentId).GroupBy(d => (d.InstrumentID, d.IsLong)).Select(g =>
			{
				FuturesPositionDetail first = g.First();
				int volume = g.Sum(d => d.Volume);
				decimal cost = g.Sum(d => d.OpenPrice * d.Volume * Instrument(d.InstrumentID).Multiplier);
				return new FuturesPosition
				{
					InvestorID = investorId, InstrumentID = first.InstrumentID, ExchangeID = first.ExchangeID, IsLong = first.IsLong, Volume = volume,
					OpenCost = cost, Margin = g.Sum(d => d.Margin)
				};
			}).ToList();
		}

		/// <summary>
		/// Accepts a limit order and fills it at once when it crosses the last price. An opening order needs the
		/// margin in available funds, a closing one the position not yet held by resting closing orders.
		/// </summary>
		public FuturesOrder InsertOrder(string investorId, string instrumentId, bool isBuy, bool isOpen, decimal price, int volume, string orderRef = "", int sessionId = 0)
		{
			Known(investorId);
			FuturesInstrument instrument = Instrument(instrumentId);
			if (instrument == null)
			{
				throw new TradeError(5, "合约" + instrumentId + "不存在");
			}
			if (price <= 0 || volume <= 0)
			{
				throw new TradeError(6, "报单价格或数量错误");
			}
			List<object> events = new List<object>();
			FuturesOrder result;
			lock (_lock)
			{
				if (isOpen && MarginOf(instrumentId, price, volume) > Account(investorId).Available)
				{
					throw new TradeError(7, "可用资金不足");
				}
				if (!isOpen)
				{
					int held = _details.Where(d => d.InvestorID == investorId && d.InstrumentID == instrumentId && d.IsLong != isBuy).Sum(d => d.Volume);
					int closing = _orders.Where(o => o.InvestorID == investorId && o.InstrumentID == instrumentId && !o.IsOpen && o.IsBuy == isBuy && o.Status == FuturesOrderStatus.Resting).Sum(o => o.Volume - o.Traded);
					if (volume > held - closing)
					{
						throw new TradeError(8, "可平仓位不足");
					}
				}
				_lastOrder++;
				FuturesOrder order = new FuturesOrder
				{
					OrderSysID = (100000 + _lastOrder).ToString(), OrderLocalID = _lastOrder.ToString(), OrderRef = orderRef ?? "", InvestorID = investorId, SessionID = sessionId,
					InstrumentID = instrumentId, ExchangeID = instrument.ExchangeID, IsBuy = isBuy, IsOpen = isOpen, Price = price, Volume = volume,
					Status = FuturesOrderStatus.Resting, InsertDate = MarketData.Today, InsertTime = MarketData.Now / 1000
				};
				_orders.Add(order);
				events.Add(order.Clone());
				decimal last = _data.QuoteOf(_data.Find(instrument.ExchangeID, instrumentId)).Last;
				if (last > 0 && (isBuy ? price >= last : price <= last))
				{
					events.Add(Fill(order, instrument, order.Volume));
					events.Add(order.Clone());
				}
				result = order.Clone();
			}
			Raise(events);
			return result;
		}

		public FuturesOrder CancelOrder(string investorId, string orderSysId)
		{
			FuturesOrder result;
			lock (_lock)
			{
				FuturesOrder order = _orders.FirstOrDefault(o => o.InvestorID == investorId && o.OrderSysID == (orderSysId ?? "").Trim());
				if (order == null || order.Status != FuturesOrderStatus.Resting)
				{
					throw new TradeError(9, order == null ? "报单不存在" : "报单已成交或已撤销，不可撤单");
				}
				order.Status = FuturesOrderStatus.Cancelled;
				result = order.Clone();
			}
			Raise(new List<object> { result });
			return result.Clone();
		}

		private FuturesAccount Known(string investorId)
		{
			FuturesAccount a = Account(investorId);
			if (a == null)
			{
				throw new TradeError(10, "投资者" + investorId + "不存在");
			}
			return a;
		}

		private decimal MarginOf(string instrumentId, decimal price, int volume)
		{
			FuturesInstrument i = Instrument(instrumentId);
			return price * volume * i.Multiplier * i.MarginRate;
		}

		/// <summary>
		/// Fills part of a resting order at its price, as a counterparty taking that many lots would.
		/// </summary>
		public void FillPart(string orderSysId, int volume)
		{
			List<object> events = new List<object>();
			lock (_lock)
			{
				FuturesOrder order = _orders.First(o => o.OrderSysID == orderSysId && o.Status == FuturesOrderStatus.Resting && volume < o.Volume - o.Traded);
				events.Add(Fill(order, Instrument(order.InstrumentID), volume));
				events.Add(order.Clone());
			}
			Raise(events);
		}

		// Fills volume lots of the order at its price: an opening trade adds a lot, a closing one takes the oldest lots of the other side.
		private FuturesTrade Fill(FuturesOrder order, FuturesInstrument instrument, int volume)
		{
			FuturesTrade trade = new FuturesTrade
			{
				TradeID = (200000 + ++_lastTrade).ToString(), OrderSysID = order.OrderSysID, OrderLocalID = order.OrderLocalID, OrderRef = order.OrderRef, InvestorID = order.InvestorID,
				InstrumentID = order.InstrumentID, ExchangeID = order.ExchangeID, IsBuy = order.IsBuy, IsOpen = order.IsOpen, Price = order.Price,
				Volume = volume, TradeDate = MarketData.Today, TradeTime = MarketData.Now / 1000
			};
			if (order.IsOpen)
			{
				_details.Add(new FuturesPositionDetail
				{
					InvestorID = order.InvestorID, InstrumentID = order.InstrumentID, ExchangeID = order.ExchangeID, TradeID = trade.TradeID, IsLong = order.IsBuy,
					OpenDate = trade.TradeDate, Volume = trade.Volume, OpenPrice = trade.Price, Margin = MarginOf(order.InstrumentID, trade.Price, trade.Volume)
				});
			}
			else
			{
				int left = trade.Volume;
				decimal profit = 0;
				foreach (FuturesPositionDetail lot in _details.Where(d => d.InvestorID == order.InvestorID && d.InstrumentID == order.InstrumentID && d.IsLong != order.IsBuy).ToList())
				{
					int take = Math.Min(left, lot.Volume);
					profit += (lot.IsLong ? trade.Price - lot.OpenPrice : lot.OpenPrice - trade.Price) * take * instrument.Multiplier;
					lot.Volume -= take;
					lot.Margin = MarginOf(lot.InstrumentID, lot.OpenPrice, lot.Volume);
					left -= take;
					if (lot.Volume == 0)
					{
						_details.Remove(lot);
					}
					if (left == 0)
					{
						break;
					}
				}
				Accounts.First(x => x.InvestorID == order.InvestorID).CloseProfit += profit;
			}
			_trades.Add(trade);
			order.Traded += volume;
			order.Status = order.Traded == order.Volume ? FuturesOrderStatus.Filled : order.Status;
			return trade.Clone();
		}

		private void Raise(List<object> events)
		{
			foreach (object e in events)
			{
				if (e is FuturesOrder order)
				{
					OrderChanged?.Invoke(order);
				}
				else
				{
					Traded?.Invoke((FuturesTrade)e);
				}
			}
		}
	}
}
