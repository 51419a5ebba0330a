// Stand-in market data: the CSV files of the data folder and the feed records built from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Quant.UnifiedApi;

namespace Quant.Stubs
{
	public class Security
	{
		public string Market, Code, Name, Type;
		public int Digits, Multiplier;
		// Shares bought today can be sold today (T+0), else from the next day.
		public bool T0;

		public string Key => Market + "." + Code;
		public bool IsIndex => Type == "index";
		public bool IsStock => Market == "SH" || Market == "SZ";
		public bool IsFutures => Market == "CFFEX" || Market == "CZCE" || Market == "DCE" || Market == "SHFE";
	}

	public class Level
	{
		public decimal Price;
		public long Volume;
	}

	public class Quote
	{
		public decimal PreClose, Open, High, Low, Last, Amount, HighLimit, LowLimit, PreSettle;
		public long Volume, OpenInterest;
		public List<Level> Bids = new List<Level>(), Asks = new List<Level>();
		// Date yyyyMMdd and time HHmmssfff; 0 means today / now.
		public int Date, Time;

		public Quote Clone()
		{
			return (Quote)MemberwiseClone();
		}
	}

	public class Tick
	{
		public int Date, Time;
		public decimal Price, Amount;
		public long Volume;
	}

	public class Bar
	{
		public string Freq;
		public int Date, Time;
		public decimal Open, High, Low, Close, Amount;
		public long Volume;

		public long Stamp => Date * 1000000L + Time;
	}

	public class Account
	{
		public string FundId, Password, OrgId, CustId, Name, Type, FuturesInvestor;
		public decimal FundAvl;
	}

	public class MarketData
	{
		private readonly object _lock = new object();
		private readonly Dictionary<string, Quote> _quotes = new Dictionary<string, Quote>();
		private readonly Dictionary<string, List<Tick>> _ticks = new Dictionary<string, List<Tick>>();
		private readonly Dictionary<string, List<Bar>> _bars = new Dictionary<string, List<Bar>>();
		private readonly List<string[]> _users = new List<string[]>();

		public readonly List<Security> Securities = new List<Security>();
		public readonly List<Account> Accounts = new List<Account>();

		public MarketData(string dir)
		{
			foreach (var r in ReadCsv(dir, "users.csv"))
			{
				_users.Add(new[] { r("service"), r("user"), r("password") });
			}
			foreach (var r in ReadCsv(dir, "securities.csv"))
			{
				int multiplier = Int(r("multiplier"));
				Securities.Add(new Security { Market = r("market"), Code = r("code"), Name = r("name"), Type = r("type"), Digits = Int(r("digits")), Multiplier = multiplier > 0 ? multiplier : 1, T0 = r("t0") == "1" });
			}
			foreach (var r in ReadCsv(dir, "quotes.csv"))
			{
				_quotes[r("market") + "." + r("code")] = new Quote
				{
					PreClose = Dec(r("preclose")), Open = Dec(r("open")), High = Dec(r("high")), Low = Dec(r("low")), Last = Dec(r("last")),
					Volume = Long(r("volume")), Amount = Dec(r("amount")), HighLimit = Dec(r("highlimit")), LowLimit = Dec(r("lowlimit")),
					Bids = Book(r("bids")), Asks = Book(r("asks")), PreSettle = Dec(r("presettle")), OpenInterest = Long(r("openinterest"))
				};
			}
			foreach (var r in ReadCsv(dir, "ticks.csv"))
			{
				ListOf(_ticks, r("market") + "." + r("code")).Add(new Tick { Date = Int(r("date")), Time = Int(r("time")), Price = Dec(r("price")), Volume = Long(r("volume")), Amount = Dec(r("amount")) });
			}
			foreach (var r in ReadCsv(dir, "kdata.csv"))
			{
				ListOf(_bars, r("market") + "." + r("code")).Add(new Bar
				{
					Freq = r("freq"), Date = Int(r("date")), Time = Int(r("time")), Open = Dec(r("open")), High = Dec(r("high")),
					Low = Dec(r("low")), Close = Dec(r("close")), Volume = Long(r("volume")), Amount = Dec(r("amount"))
				});
			}
			foreach (var key in _ticks.Keys.ToList())
			{
				_ticks[key] = _ticks[key].OrderBy(t => t.Date).ThenBy(t => t.Time).ToList();
			}
			foreach (var key in _bars.Keys.ToList())
			{
				_bars[key] = _bars[key].OrderBy(b => b.Stamp).ToList();
			}
			foreach (var r in ReadCsv(dir, "accounts.csv"))
			{
				Accounts.Add(new Account { FundId = r("fundid"), Password = r("password"), OrgId = r("orgid"), CustId = r("custid"), Name = r("name"), Type = r("type"), FundAvl = Dec(r("fundavl")), FuturesInvestor = r("futuresinvestor") });
			}
		}

		public static int Today => int.Parse(DateTime.Now.ToString("yyyyMMdd"));
		public static int Now => int.Parse(DateTime.Now.ToString("HHmmssfff"));

		public static int MarketId(string market)
		{
			switch (market)
			{
				case "SH": return 1;
				case "SZ": return 2;
				case "CFFEX": return 3;
				case "CZCE": return 4;
				case "DCE": return 5;
				case "SHFE": return 6;
				case "SHOP": return 8;
				case "HK": return 9;
				case "SZOP": return 11;
				default: return 0;
			}
		}

		public static int Px(decimal price)
		{
			return (int)Math.Round(price * 10000m, MidpointRounding.AwayFromZero);
		}

		public static long Amt(decimal amount)
		{
			return (long)Math.Round(amount, MidpointRounding.AwayFromZero);
		}

		public bool CheckUser(string service, string user, string password, bool hexToo = false)
		{
			return _users.Any(u => u[0] == service && u[1] == user && (u[2] == password || hexToo && Hex(u[2]) == password));
		}

		public static string Hex(string text)
		{
			return string.Concat(Encoding.UTF8.GetBytes(text ?? "").Select(b => b.ToString("x2")));
		}

		public Security Find(string market, string code)
		{
			return Securities.FirstOrDefault(s => s.Market == market && s.Code == code);
		}

		// "MARKET.CODE" as the history callers send it.
		public Security Find(string key)
		{
			int dot = (key ?? "").IndexOf('.');
			return dot < 0 ? null : Find(key.Substring(0, dot).Trim(), key.Substring(dot + 1).Trim());
		}

		public Quote QuoteOf(Security s)
		{
			lock (_lock)
			{
				Quote stored;
				Quote q = _quotes.TryGetValue(s.Key, out stored) ? stored.Clone() : new Quote();
				q.Date = q.Date != 0 ? q.Date : Today;
				q.Time = q.Time != 0 ? q.Time : Now;
				return q;
			}
		}

		public void Update(Security s, decimal last, long volume, decimal amount)
		{
			lock (_lock)
			{
				Quote q;
				if (!_quotes.TryGetValue(s.Key, out q))
				{
					_quotes[s.Key] = q = new Quote();
				}
				q.Open = q.Open != 0 ? q.Open : last;
				q.High = Math.Max(q.High, last);
				q.Low = q.Low != 0 ? Math.Min(q.Low, last) : last;
				q.Last = last;
				q.Volume = volume;
				q.Amount = amount;
				q.Time = 0;
			}
		}

		// Every tick of the code as a quote: running open/high/low of its day, the rest from quotes.csv.
		public List<Quote> TickQuotes(Security s)
		{
			Quote baseQuote = QuoteOf(s);
			List<Quote> list = new List<Quote>();
			List<Tick> ticks;
			if (!_ticks.TryGetValue(s.Key, out ticks))
			{
				return list;
			}
			decimal open = 0, high = 0, low = 0;
			int day = -1;
			foreach (Tick t in ticks)
			{
				if (t.Date != day)
				{
					day = t.Date;
					open = high = low = t.Price;
				}
				high = Math.Max(high, t.Price);
				low = Math.Min(low, t.Price);
				Quote q = baseQuote.Clone();
				q.Date = t.Date;
				q.Time = t.Time;
				q.Open = open;
				q.High = high;
				q.Low = low;
				q.Last = t.Price;
				q.Volume = t.Volume;
				q.Amount = t.Amount;
				list.Add(q);
			}
			return list;
		}

		public List<Bar> Bars(Security s, string freq)
		{
			List<Bar> bars;
			return _bars.TryGetValue(s.Key, out bars) ? bars.Where(b => b.Freq == freq).ToList() : new List<Bar>();
		}

		public static List<T> LatestDay<T>(List<T> list, Func<T, int> date)
		{
			return list.Count == 0 ? list : list.Where(x => date(x) == date(list[list.Count - 1])).ToList();
		}

		// The latest day's 1m bars as Stock_KData, with running day totals.
		public List<SipMarketApi.Stock_KData> MinuteKData(Security s)
		{
			List<SipMarketApi.Stock_KData> list = new List<SipMarketApi.Stock_KData>();
			decimal preClose = QuoteOf(s).PreClose;
			long totalVolume = 0, totalAmount = 0;
			foreach (Bar b in LatestDay(Bars(s, "1m"), b => b.Date))
			{
				totalVolume += b.Volume;
				totalAmount += Amt(b.Amount);
				list.Add(new SipMarketApi.Stock_KData
				{
					nDate = (uint)b.Date, nTime = b.Time, nPreClose = Px(preClose), nOpen = Px(b.Open), nHigh = Px(b.High), nLow = Px(b.Low), nClose = Px(b.Close),
					iVolume = b.Volume, iValTotal = Amt(b.Amount), iTotalVolume = totalVolume, iTotalTurnOver = totalAmount, nValIncrease = Px(b.Close) - Px(preClose)
				});
				preClose = b.Close;
			}
			return list;
		}

		// The feed record of a code for a service id, or null when that pair has none.
		public byte[] Record(Security s, int service)
		{
			Quote q = QuoteOf(s);
			if (s.IsStock && service == 7)
			{
				List<SipMarketApi.Stock_KData> bars = MinuteKData(s);
				return Wire.Bytes(bars.Count > 0 ? bars[bars.Count - 1] : new SipMarketApi.Stock_KData
				{
					nDate = (uint)q.Date, nTime = q.Time / 100000 * 100, nPreClose = Px(q.PreClose), nOpen = Px(q.Open), nHigh = Px(q.High), nLow = Px(q.Low), nClose = Px(q.Last),
					iVolume = q.Volume, iValTotal = Amt(q.Amount), iTotalVolume = q.Volume, iTotalTurnOver = Amt(q.Amount), nValIncrease = Px(q.Last) - Px(q.PreClose)
				});
			}
			if (s.IsStock && s.IsIndex)
			{
				return service == 0 ? Wire.Bytes(Index(q)) : null;
			}
			if (s.IsStock && (service == 9 || service == 6 || service == 5))
			{
				return Wire.Bytes(L1(q));
			}
			if (s.IsStock && service == 4)
			{
				return Wire.Bytes(L2(q));
			}
			if (s.IsStock && service == 1)
			{
				return StepTrade(s);
			}
			if (s.IsFutures && service == 1)
			{
				return Wire.Bytes(Futures(q));
			}
			if (s.Market == "SHOP" && service == 2)
			{
				return Wire.Bytes(Option(q));
			}
			if (s.Market == "HK" && service == 2)
			{
				return Wire.Bytes(HK(s, q));
			}
			return null;
		}

		// The code's last tick as one trade: the volume since the tick before it that day, at the tick's price; an up tick
		// is a buy, a down tick a sell. Null when the code has no ticks.
		private byte[] StepTrade(Security s)
		{
			List<Tick> ticks;
			if (!_ticks.TryGetValue(s.Key, out ticks))
			{
				return null;
			}
			Tick t = ticks[ticks.Count - 1];
			Tick before = ticks.Count > 1 && ticks[ticks.Count - 2].Date == t.Date ? ticks[ticks.Count - 2] : new Tick { Price = t.Price };
			long qty = t.Volume - before.Volume;
			char bs = t.Price > before.Price ? 'B' : t.Price < before.Price ? 'S' : 'N';
			if (s.Market == "SH")
			{
				return Wire.Bytes(new SipMarketApi.SH_StockStepTrade
				{
					nTradeIndex = ticks.Count, nTradeTime = t.Time, nTradePrice = Px(t.Price), iTradeQty = qty, iTradeMoney = Amt(t.Price * qty), cTradeBSflag = bs, sRes = new char[3]
				});
			}
			return Wire.Bytes(new SipMarketApi.SZ_StockStepTrade
			{
				i64ApplSeqNum = ticks.Count, sMDStreamID = new char[3], sSecurityID = s.Code.PadRight(8, '\0').ToCharArray(), sSecurityIDSource = new char[4],
				i64LastPx = Px(t.Price), i64LastQty = qty, cExecType = 'F', i64TransactTime = t.Date * 1000000000L + t.Time
			});
		}

		public static SipMarketApi.Stock_MarketDataL1 L1(Quote q)
		{
			return new SipMarketApi.Stock_MarketDataL1
			{
				nTime = q.Time, nPreClose = U(q.PreClose), nOpen = U(q.Open), nHigh = U(q.High), nLow = U(q.Low), nMatch = U(q.Last),
				nAskPrice = Prices(q.Asks, 5), nAskVol = Volumes(q.Asks, 5), nBidPrice = Prices(q.Bids, 5), nBidVol = Volumes(q.Bids, 5),
				iVolume = q.Volume, iTurnover = Amt(q.Amount), nHighLimited = U(q.HighLimit), nLowLimited = U(q.LowLimit), sTradingPhraseCode = new char[8]
			};
		}

		public static SipMarketApi.Stock_MarketDataL2 L2(Quote q)
		{
			return new SipMarketApi.Stock_MarketDataL2
			{
				nTime = q.Time, nPreClose = U(q.PreClose), nOpen = U(q.Open), nHigh = U(q.High), nLow = U(q.Low), nMatch = U(q.Last),
				nAskPrice = Prices(q.Asks, 10), nAskVol = Volumes(q.Asks, 10), nBidPrice = Prices(q.Bids, 10), nBidVol = Volumes(q.Bids, 10),
				iVolume = q.Volume, iTurnover = Amt(q.Amount), nTotalBidVol = q.Bids.Sum(l => l.Volume), nTotalAskVol = q.Asks.Sum(l => l.Volume),
				nWeightedAvgBidPrice = Average(q.Bids), nWeightedAvgAskPrice = Average(q.Asks),
				nHighLimited = U(q.HighLimit), nLowLimited = U(q.LowLimit), sPrefix = new char[4], sTradingPhraseCode = new char[8]
			};
		}

		public static SipMarketApi.Stock_IndexData Index(Quote q)
		{
			return new SipMarketApi.Stock_IndexData
			{
				nTime = q.Time, nOpenIndex = Px(q.Open), nHighIndex = Px(q.High), nLowIndex = Px(q.Low), nLastIndex = Px(q.Last),
				iTotalVolume = q.Volume, iTurnover = Amt(q.Amount), nPreCloseIndex = Px(q.PreClose)
			};
		}

		public static SipMarketApi.Futures_MarketData Futures(Quote q)
		{
			return new SipMarketApi.Futures_MarketData
			{
				nTime = q.Time, nPreClose = U(q.PreClose), nPreSettlePrice = U(q.PreSettle), nOpen = U(q.Open), nHigh = U(q.High), nLow = U(q.Low), nMatch = U(q.Last),
				iVolume = q.Volume, iTurnover = Amt(q.Amount), iOpenInterest = q.OpenInterest, nHighLimited = U(q.HighLimit), nLowLimited = U(q.LowLimit),
				nAskPrice = Prices(q.Asks, 5), nAskVol = Volumes(q.Asks, 5), nBidPrice = Prices(q.Bids, 5), nBidVol = Volumes(q.Bids, 5)
			};
		}

		public static SipMarketApi.SHOP_MarketData Option(Quote q)
		{
			return new SipMarketApi.SHOP_MarketData
			{
				DataTimeStamp = q.Time, PreSettlPrice = Px(q.PreSettle), OpenPx = Px(q.Open), HighPx = Px(q.High), LowPx = Px(q.Low), LastPx = Px(q.Last),
				TotalLongPosition = q.OpenInterest, TotalVolumeTrade = q.Volume, TotalValueTrade = Amt(q.Amount), TradingPhaseCode = "",
				BidPx = Array.ConvertAll(Prices(q.Bids, 5), p => (long)p), BidSize = Array.ConvertAll(Volumes(q.Bids, 5), v => (long)v),
				OfferPx = Array.ConvertAll(Prices(q.Asks, 5), p => (long)p), OfferSize = Array.ConvertAll(Volumes(q.Asks, 5), v => (long)v)
			};
		}

		// One HK quote in a packet of one message.
		public static SipMarketApi.PomdPacket HK(Security s, Quote q)
		{
			SipMarketApi.Stock_HKMarketData data = new SipMarketApi.Stock_HKMarketData
			{
				usMsgSize = (ushort)Marshal.SizeOf<SipMarketApi.Stock_HKMarketData>(), uSecurityCode = uint.Parse(s.Code), ltime = q.Date * 1000000000L + q.Time,
				iPrelosePrice = Px(q.PreClose), iPrice = Px(q.Open), iHighPrice = Px(q.High), iLowPrice = Px(q.Low), iLastPrice = Px(q.Last),
				ulSharesTraded = (ulong)q.Volume, lTurnover = Amt(q.Amount), iVWAP = q.Volume > 0 ? Px(q.Amount / q.Volume) : 0,
				iPrice_b = Array.ConvertAll(Prices(q.Bids, 10), p => (int)p), uQuantity_b = Array.ConvertAll(Volumes(q.Bids, 10), v => (ulong)v),
				iPrice_s = Array.ConvertAll(Prices(q.Asks, 10), p => (int)p), uQuantity_s = Array.ConvertAll(Volumes(q.Asks, 10), v => (ulong)v)
			};
			int head = (int)Marshal.OffsetOf<SipMarketApi.PomdPacket>("MarketData");
			return new SipMarketApi.PomdPacket { usPkgSize = (ushort)(head + data.usMsgSize), ucMsgCout = (char)1, MarketData = data, pdata = new char[7856] };
		}

		public static uint U(decimal price)
		{
			return (uint)Math.Max(0, Px(price));
		}

		public static uint[] Prices(List<Level> book, int n)
		{
			return Enumerable.Range(0, n).Select(i => i < book.Count ? U(book[i].Price) : 0u).ToArray();
		}

		public static uint[] Volumes(List<Level> book, int n)
		{
			return Enumerable.Range(0, n).Select(i => i < book.Count ? (uint)book[i].Volume : 0u).ToArray();
		}

		private static uint Average(List<Level> book)
		{
			long volume = book.Sum(l => l.Volume);
			return volume == 0 ? 0 : U(book.Sum(l => l.Price * l.Volume) / volume);
		}

		private static List<Level> Book(string text)
		{
			return text.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':'))
				.Select(p => new Level { Price = Dec(p[0]), Volume = p.Length > 1 ? Long(p[1]) : 0 }).ToList();
		}

		private static List<V> ListOf<V>(Dictionary<string, List<V>> map, string key)
		{
			List<V> list;
			if (!map.TryGetValue(key, out list))
			{
				map[key] = list = new List<V>();
			}
			return list;
		}

		// Each row as a lookup by column name; a missing column reads as empty.
		internal static List<Func<string, string>> ReadCsv(string dir, string name)
		{
			string path = Path.Combine(dir, name);
			string[] lines = File.Exists(path) ? File.ReadAllLines(path, Encoding.UTF8) : new string[0];
			string[] header = lines.Length > 0 ? lines[0].Split(',').Select(h => h.Trim()).ToArray() : new string[0];
			return lines.Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).Select(cells => (Func<string, string>)(column =>
			{
				int i = Array.IndexOf(header, column);
				return i >= 0 && i < cells.Length ? cells[i].Trim() : "";
			})).ToList();
		}

		internal static decimal Dec(string s)
		{
			return string.IsNullOrEmpty(s) ? 0 : decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static long Long(string s)
		{
			return string.IsNullOrEmpty(s) ? 0 : (long)Dec(s);
		}

		private static int Int(string s)
		{
			return (int)Long(s);
		}
	}
}
