// Stand-in for the history feed that libmdapi.dll talks to: ticks, kdata and code info from the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Quant.UnifiedApi;

namespace Quant.Stubs
{
	public class HistoryService
	{
		private static readonly string[] _freqs = { "1m", "5m", "15m", "30m", "60m", "1d", "1w", "1mon" };
		private static readonly string[] _restoreTypes = { "不复权", "前复权", "后复权" };
		private readonly MarketData _data;

		public HistoryService(MarketData data)
		{
			_data = data;
		}

		public void Serve(TcpClient client)
		{
			Wire.Serve(client.GetStream(), Handle);
		}

		private WireWriter Handle(string op, WireReader r)
		{
			switch (op)
			{
				case "login":
					return Wire.Rc(_data.CheckUser("history", r.Str(), r.Str()) ? 0 : -2);
				case "ticks":
				{
					int kind = r.I32();
					string list = r.Str();
					long begin = Stamp(r.Str()), end = Stamp(r.Str());
					return Ticks(kind, list, q => q.Where(t => Between(t.Date * 1000000L + t.Time / 1000, begin, end)));
				}
				case "last_ticks":
				{
					int kind = r.I32();
					string list = r.Str();
					int n = r.I32();
					return Ticks(kind, list, q => Last(MarketData.LatestDay(q.ToList(), t => t.Date), n));
				}
				case "kdata":
				{
					string list = r.Str();
					int begin = (int)Stamp(r.Str()), end = (int)Stamp(r.Str());
					return Kdata(list, r.Str(), r.Str(), bars => bars.Where(b => Between(b.Date, begin, end)));
				}
				case "last_kdata":
				{
					string list = r.Str();
					int n = r.I32();
					return Kdata(list, r.Str(), r.Str(), bars => Last(bars, n));
				}
				case "kdata_bytime":
				{
					string list = r.Str();
					int[] nums = r.Str().Split(',').Select(x => (int)Stamp(x)).ToArray();
					string time = r.Str().Trim();
					long at = Stamp(time.Length == 8 ? time + "000000" : time);
					int after = nums.Length > 1 ? nums[1] : 0;
					return Kdata(list, r.Str(), r.Str(), bars => Last(bars.Where(b => b.Stamp < at), nums[0]).Concat(bars.Where(b => b.Stamp >= at).Take(after)));
				}
				case "codeinfo":
					return CodeInfo(r.Str(), r.Str());
				default:
					return Wire.Rc(-1);
			}
		}

		private static long Stamp(string text)
		{
			long v;
			return long.TryParse(text.Trim(), out v) ? v : 0;
		}

		private static bool Between(long v, long begin, long end)
		{
			return v >= begin && v <= end;
		}

		private static IEnumerable<T> Last<T>(IEnumerable<T> items, int n)
		{
			List<T> list = items.ToList();
			return list.Skip(Math.Max(0, list.Count - Math.Max(0, n)));
		}

		private List<Security> Codes(string list)
		{
			return list.Split(',').Select(_data.Find).Where(s => s != null).ToList();
		}

		private WireWriter Ticks(int kind, string list, Func<IEnumerable<Quote>, IEnumerable<Quote>> pick)
		{
			MemoryStream records = new MemoryStream();
			int count = 0;
			foreach (Security sec in Codes(list))
			{
				foreach (Quote q in pick(_data.TickQuotes(sec)))
				{
					byte[] b = kind == 1 ? Wire.Bytes(IndexTick(sec, q)) : kind == 2 ? Wire.Bytes(FuturesTick(sec, q)) : kind == 3 ? Wire.Bytes(OptionsTick(sec, q)) : Wire.Bytes(SecurityTick(sec, q));
					records.Write(b, 0, b.Length);
					count++;
				}
			}
			return Wire.Rc(0).I32(count).Blob(records.ToArray());
		}

		// The sample data has no corporate actions, so all three restore types give the same prices.
		private WireWriter Kdata(string list, string freq, string fq, Func<List<Bar>, IEnumerable<Bar>> pick)
		{
			if (!_freqs.Contains(freq) || !_restoreTypes.Contains(fq))
			{
				return Wire.Rc(-1).I32(0).Blob(null);
			}
			MemoryStream records = new MemoryStream();
			int count = 0;
			foreach (Security sec in Codes(list))
			{
				foreach (Bar bar in pick(_data.Bars(sec, freq)))
				{
					byte[] b = Wire.Bytes(new MdApi.SecurityKdata
					{
						sSymbol = sec.Code, uDay = bar.Date, nTime = bar.Time, nValOpen = MarketData.Px(bar.Open), nValHigh = MarketData.Px(bar.High),
						nValLow = MarketData.Px(bar.Low), nValClose = MarketData.Px(bar.Close), i64Volume = bar.Volume, i64ValTotal = MarketData.Amt(bar.Amount)
					});
					records.Write(b, 0, b.Length);
					count++;
				}
			}
			return Wire.Rc(0).I32(count).Blob(records.ToArray());
		}

		private WireWriter CodeInfo(string code, string date)
		{
			Security sec = _data.Find(code);
			if (sec == null)
			{
				return Wire.Rc(-1).Blob(null);
			}
			Quote q = _data.QuoteOf(sec);
			int day = (int)Stamp(date);
			MdApi.CodeInfo info = new MdApi.CodeInfo
			{
				sSymbol = sec.Code, nSectype = Array.IndexOf(new[] { "stock", "fund", "bond", "index", "futures", "option" }, sec.Type) + 1, sSecname = sec.Name,
				uDate = (uint)(day > 0 ? day : MarketData.Today), uHighLimited = MarketData.U(q.HighLimit), uLowLimited = MarketData.U(q.LowLimit),
				nMultiplier = sec.Multiplier, nPriceTick = (int)Math.Pow(10, Math.Max(0, 4 - sec.Digits))
			};
			return Wire.Rc(0).Blob(Wire.Bytes(info));
		}

		private static MdApi.SecurityTickData SecurityTick(Security sec, Quote q)
		{
			return new MdApi.SecurityTickData
			{
				sSymbol = sec.Code, nTime = q.Time, uPreClose = MarketData.U(q.PreClose), uOpen = MarketData.U(q.Open), uHigh = MarketData.U(q.High),
				uLow = MarketData.U(q.Low), uMatch = MarketData.U(q.Last), uAskPrice = MarketData.Prices(q.Asks, 10), uAskVol = MarketData.Volumes(q.Asks, 10),
				uBidPrice = MarketData.Prices(q.Bids, 10), uBidVol = MarketData.Volumes(q.Bids, 10), iVolume = q.Volume, iTurnover = MarketData.Amt(q.Amount),
				iTotalBidVol = q.Bids.Sum(l => l.Volume), iTotalAskVol = q.Asks.Sum(l => l.Volume), uHighLimited = MarketData.U(q.HighLimit),
				uLowLimited = MarketData.U(q.LowLimit), sPrefix = "", sTradingPhraseCode = ""
			};
		}

		private static MdApi.IndexTickData IndexTick(Security sec, Quote q)
		{
			return new MdApi.IndexTickData
			{
				sSymbol = sec.Code, nTime = q.Time, nOpenIndex = MarketData.Px(q.Open), nHighIndex = MarketData.Px(q.High), nLowIndex = MarketData.Px(q.Low),
				nLastIndex = MarketData.Px(q.Last), iTotalVolume = q.Volume, iTurnover = MarketData.Amt(q.Amount), nPreCloseIndex = MarketData.Px(q.PreClose)
			};
		}

		private static MdApi.FuturesTickData FuturesTick(Security sec, Quote q)
		{
			return new MdApi.FuturesTickData
			{
				sSymbol = sec.Code, nTime = q.Time, uPreClose = MarketData.U(q.PreClose), uPreSettlePrice = MarketData.U(q.PreSettle), uOpen = MarketData.U(q.Open),
				uHigh = MarketData.U(q.High), uLow = MarketData.U(q.Low), uMatch = MarketData.U(q.Last), iVolume = q.Volume, iTurnover = MarketData.Amt(q.Amount),
				iOpenInterest = q.OpenInterest, uHighLimited = MarketData.U(q.HighLimit), uLowLimited = MarketData.U(q.LowLimit),
				uAskPrice = MarketData.Prices(q.Asks, 5), uAskVol = MarketData.Volumes(q.Asks, 5), uBidPrice = MarketData.Prices(q.Bids, 5), uBidVol = MarketData.Volumes(q.Bids, 5)
			};
		}

		private static MdApi.OptionsTickData OptionsTick(Security sec, Quote q)
		{
			return new MdApi.OptionsTickData
			{
				sSymbol = sec.Code, nDataTimestamp = q.Time, iPreSettlPrice = MarketData.Px(q.PreSettle), iOpenPx = MarketData.Px(q.Open), iHighPx = MarketData.Px(q.High),
				iLowPx = MarketData.Px(q.Low), iLastPx = MarketData.Px(q.Last), iTotalLongPosition = q.OpenInterest,
				iBidSize = Longs(MarketData.Volumes(q.Bids, 5)), iBidPx = Longs(MarketData.Prices(q.Bids, 5)), iOfferSize = Longs(MarketData.Volumes(q.Asks, 5)),
				iOfferPx = Longs(MarketData.Prices(q.Asks, 5)), iTotalVolumeTrade = q.Volume, iTotalValueTrade = MarketData.Amt(q.Amount), sTradingPhaseCode = "", sTransactTimeOnly = ""
			};
		}

		private static long[] Longs(uint[] values)
		{
			return values.Select(v => (long)v).ToArray();
		}
	}
}
