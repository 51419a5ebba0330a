/*
 * Converts raw market-API structures into the application's quote models and fetches snapshots
 * from the session held in GlobalCache.MdApi. Every price goes through GetPrice, which divides the
 * integer by 10000 and rounds to the given digits. The stock and futures quote converters also
 * divide volumes by a unit. The public snapshot methods pass a request-or-read delegate to
 * GetSnapshot, convert the returned struct, and then fill in the code, name and market fields that
 * the converters leave empty. Names and digits come from StockDictionary, and market IDs and
 * market codes translate through the single _markets table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using Quant.Common.Models;
using Quant.Common.Utils;
using static Quant.UnifiedApi.SipMarketApi;

namespace Quant.Services
{
	/// <summary>
	/// 行情转换与快照。行情接口的价格为整数×10000，按证券的小数位数四舍五入；unit换算成交量（如股转手为100）
	/// </summary>
	public static partial class MarketManager
	{
		/// <summary>
		/// 行情接口的市场ID
		/// </summary>
		private static readonly Dictionary<string, string> _markets = new Dictionary<string, string>
		{
			{ "1", "SH" }, { "2", "SZ" }, { "3", "CFFEX" }, { "4", "CZCE" }, { "5", "DCE" }, { "6", "SHFE" }, { "8", "SHOP" }, { "9", "HK" }, { "11", "SZOP" }
		};

		/// <summary>
		/// Null is checked first because Dictionary.TryGetValue throws on a null key; an unknown ID
		/// gives an empty string, e.g. "3" gives "CFFEX" and "7" gives "".
		/// </summary>
		public static string GetMarketByID(string marketID)
		{
			string market;
			return marketID != null && _markets.TryGetValue(marketID, out market) ? market : string.Empty;
		}

		public static string GetMarketID(string market)
		{
			// Reverse lookup by scanning the values; a market code not in the table yields an
			// empty string rather than throwing.
			return _markets.Where(p => p.Value == market).Select(p => p.Key).DefaultIfEmpty(string.Empty).First();
		}

		/// <summary>
		/// 证券的价格小数位数，字典中没有时为2
		/// </summary>
		public static int GetPriceDigits(string code, string marketID)
		{
			var stock = StockDictionary.GetStockByCode(code, marketID);
			return stock != null ? stock.PriceDigits : 2;
		}

		/// <summary>
		/// Worked example: raw 123450 with digits 2 is 12.345, which rounds away from zero to
		/// 12.35; CreateTruncating accepts whatever numeric width the API struct uses.
		/// </summary>
		private static decimal GetPrice<T>(T value, int digits) where T : INumberBase<T>
		{
			return Math.Round(decimal.CreateTruncating(value) / 10000m, digits, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Levels are numbered from 1 in array order, and volumes[i] pairs with prices[i], so the
		/// volume array must be at least as long as the price array. Volume is divided by unit and
		/// cast to long, which truncates: 1250 with unit 100 gives 12.
		/// </summary>
		private static List<TickPriceInfo> GetLevels<TPrice, TVolume>(TPrice[] prices, TVolume[] volumes, int digits, decimal unit) where TPrice : INumberBase<TPrice> where TVolume : INumberBase<TVolume>
		{
			return prices.Select((p, i) => new TickPriceInfo { Index = i + 1, Price = GetPrice(p, digits), Volume = (long)(decimal.CreateTruncating(volumes[i]) / unit) }).ToList();
		}

		/// <summary>
		/// K-line prices are always rounded to 3 decimals here, whatever the security; volume and
		/// turnover are copied as they are.
		/// </summary>
		public static StockKData GetStockKData(Stock_KData data)
		{
			return new StockKData
			{
				Time = DateTimeUtils.GetDateTime((int)data.nDate, data.nTime),
				NOpen = GetPrice(data.nOpen, 3),
				NHigh = GetPrice(data.nHigh, 3),
				NLow = GetPrice(data.nLow, 3),
				NClose = GetPrice(data.nClose, 3),
				IVolume = data.iVolume,
				IValTotal = data.iValTotal
			};
		}

		public static MarketRealData GetMarketData(Stock_MarketDataL1 data, int digits, string market, decimal unit)
		{
			// L1 and L2 quotes share the same fields, so both pack pre-close, last, upper limit
			// and lower limit into the order the generic converter expects.
			return GetMarketData(new[] { data.nPreClose, data.nMatch, data.nHighLimited, data.nLowLimited },
				data.iVolume, data.nBidPrice, data.nBidVol, data.nAskPrice, data.nAskVol, digits, market, unit);
		}

		public static MarketRealData GetMarketData(Stock_MarketDataL2 data, int digits, string market, decimal unit)
		{
			return GetMarketData(new[] { data.nPreClose, data.nMatch, data.nHighLimited, data.nLowLimited },
				data.iVolume, data.nBidPrice, data.nBidVol, data.nAskPrice, data.nAskVol, digits, market, unit);
		}

		public static MarketRealData GetFuturesMarketData(Futures_MarketData data, int digits)
		{
			// Futures volumes are not rescaled (unit 1), and the market is left null; the snapshot
			// caller sets Market afterwards.
			return GetMarketData(new[] { data.nPreClose, data.nMatch, data.nHighLimited, data.nLowLimited },
				data.iVolume, data.nBidPrice, data.nBidVol, data.nAskPrice, data.nAskVol, digits, null, decimal.One);
		}

		public static MarketRealData GetHKMarketData(Stock_HKMarketData data, int digits, string market, decimal unit)
		{
			// The HK structure has no limit prices, so zeros are passed and NHighLimit and
			// NLowLimit come out as 0.
			return GetMarketData(new[] { data.iPrelosePrice, data.iLastPrice, 0, 0 },
				data.ulSharesTraded, data.iPrice_b, data.uQuantity_b, data.iPrice_s, data.uQuantity_s, digits, market, unit);
		}

		/// <summary>
		/// prices：昨收、最新、涨停、跌停
		/// </summary>
		private static MarketRealData GetMarketData<TPrice, TVolume>(TPrice[] prices, decimal volume, TPrice[] bidPrices, TVolume[] bidVolumes, TPrice[] askPrices, TVolume[] askVolumes, int digits, string market, decimal unit)
			where TPrice : INumberBase<TPrice> where TVolume : INumberBase<TVolume>
		{
			// Unlike the levels, total volume is divided by unit without truncation, so it can
			// keep a fraction, e.g. 1250 / 100 = 12.5.
			return new MarketRealData
			{
				Market = market,
				NPreClose = GetPrice(prices[0], digits),
				NDealPrice = GetPrice(prices[1], digits),
				NHighLimit = GetPrice(prices[2], digits),
				NLowLimit = GetPrice(prices[3], digits),
				IVolume = volume / unit,
				BuyList = GetLevels(bidPrices, bidVolumes, digits, unit),
				SellList = GetLevels(askPrices, askVolumes, digits, unit)
			};
		}

		public static StockStepTrade GetStockStepTrade(SH_StockStepTrade data, int digits)
		{
			return new StockStepTrade
			{
				Time = data.nTradeTime,
				Price = GetPrice(data.nTradePrice, digits),
				Quantity = data.iTradeQty,
				Amount = data.iTradeMoney,
				BsFlag = data.cTradeBSflag.ToString()
			};
		}

		public static StockStepTrade GetStockStepTrade(SZ_StockStepTrade data, int digits)
		{
			// The SZ amount is computed as the already rounded price times the quantity, rather
			// than read from the record.
			decimal price = GetPrice(data.i64LastPx, digits);
			return new StockStepTrade
			{
				Time = data.i64TransactTime,
				Price = price,
				Quantity = data.i64LastQty,
				Amount = price * data.i64LastQty,
				BsFlag = data.cExecType.ToString()
			};
		}

		public static StockIndexData GetIndexData(Stock_IndexData data)
		{
			return new StockIndexData { LastIndex = GetPrice(data.nLastIndex, 2) };
		}

		public static OptionMarketData GetOptionMarketData(SHOP_MarketData data, int digits)
		{
			// Option order-book volumes use unit 1, so contract quantities stay unscaled. SH
			// options fill a pre-settlement price, while the SZ variant below fills pre-close and
			// limit prices instead.
			return new OptionMarketData
			{
				Time = data.DataTimeStamp,
				PreSettlePrice = GetPrice(data.PreSettlPrice, digits),
				OpenPrice = GetPrice(data.OpenPx, digits),
				HighPrice = GetPrice(data.HighPx, digits),
				LowPrice = GetPrice(data.LowPx, digits),
				LastPrice = GetPrice(data.LastPx, digits),
				TotalVolume = data.TotalVolumeTrade,
				TotalAmount = data.TotalValueTrade,
				OpenInterest = data.TotalLongPosition,
				TradingPhaseCode = data.TradingPhaseCode,
				BuyList = GetLevels(data.BidPx, data.BidSize, digits, decimal.One),
				SellList = GetLevels(data.OfferPx, data.OfferSize, digits, decimal.One)
			};
		}

		public static OptionMarketData GetSZOptionMarketData(SZOP_MarketData data, int digits)
		{
			return new OptionMarketData
			{
				Time = data.nTime,
				PreClosePrice = GetPrice(data.i64PrevClosePx, digits),
				OpenPrice = GetPrice(data.i64OpenPrice, digits),
				HighPrice = GetPrice(data.i64HighPrice, digits),
				LowPrice = GetPrice(data.i64LowPrice, digits),
				LastPrice = GetPrice(data.i64LastPrice, digits),
				HighLimit = GetPrice(data.i64PriceUpperLimit, digits),
				LowLimit = GetPrice(data.i64PriceLowerLimit, digits),
				TotalVolume = data.i64TotalVolumeTrade,
				TotalAmount = data.i64TotalValueTrade,
				OpenInterest = data.i64ContractPosition,
				TradingPhaseCode = data.sTradingPhaseCode,
				BuyList = GetLevels(data.i64BidPrice, data.i64BidQty, digits, decimal.One),
				SellList = GetLevels(data.i64OfferPrice, data.i64OfferQty, digits, decimal.One)
			};
		}

		/// <summary>
		/// 读取快照：call 把快照读进所给的内存，返回0为成功；行情接口未创建或失败时返回null
		/// </summary>
		private static T? GetSnapshot<T>(Func<IntPtr, int> call) where T : struct
		{
			// The unmanaged buffer sized for T is freed in finally whether or not the call
			// succeeds, and PtrToStructure copies the data out before the free. When MdApi is
			// null, the && short-circuits, so the delegate, which dereferences MdApi, is never
			// invoked.
			var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
			try
			{
				return GlobalCache.MdApi != null && call(ptr) == 0 ? Marshal.PtrToStructure<T>(ptr) : (T?)null;
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		/// <summary>
		/// 证券的行情快照：期货走期货快照，其余走L1快照
		/// </summary>
		public static MarketRealData GetMarketData(StockInfoItem stock, bool isRequest)
		{
			if (stock == null)
			{
				return null;
			}
			// Futures use a different struct, and their digits come from the dictionary by
			// instrument ID, so they go through GetFuturesMarketData.
			if (stock.StockType == StockType.期货)
			{
				return GetFuturesMarketData(stock.StockCode, stock.Market, isRequest);
			}
			// isRequest true asks the server for a fresh snapshot; false uses the Get call
			// instead.
			var data = GetSnapshot<Stock_MarketDataL1>(p => isRequest ? GlobalCache.MdApi.ReqStockMarketData(stock.Market, stock.StockCode, p) : GlobalCache.MdApi.GetStockMarketData(stock.Market, stock.StockCode, p));
			if (data == null)
			{
				return null;
			}
			// Unit 100 converts stock volumes as described on the class. The converter does not
			// know the code or name, so they are set afterwards.
			var marketData = GetMarketData(data.Value, stock.PriceDigits, stock.Market, 100m);
			marketData.MarketID = stock.MarketID;
			marketData.StockCode = stock.StockCode;
			marketData.StockName = stock.StockName;
			return marketData;
		}

		public static StockIndexData GetIndexData(string code, string market, bool isRequest)
		{
			var data = GetSnapshot<Stock_IndexData>(p => isRequest ? GlobalCache.MdApi.ReqIndexMarketData(market, code, p) : GlobalCache.MdApi.GetIndexMarketData(market, code, p));
			if (data == null)
			{
				return null;
			}
			var indexData = GetIndexData(data.Value);
			indexData.Market = market;
			indexData.StockCode = code;
			// The name lookup uses the "market.code" key form, so an index missing from the
			// dictionary gets a null name.
			var stock = StockDictionary.GetStockItem(market + "." + code);
			indexData.StockName = stock == null ? null : stock.StockName;
			return indexData;
		}

		public static MarketRealData GetFuturesMarketData(string instrumentID, string exchangeID, bool isRequest)
		{
			var data = GetSnapshot<Futures_MarketData>(p => isRequest ? GlobalCache.MdApi.ReqFuturesMarketData(exchangeID, instrumentID, p) : GlobalCache.MdApi.GetFuturesMarketData(exchangeID, instrumentID, p));
			if (data == null)
			{
				return null;
			}
			// The exchange code is mapped back to a market ID so the dictionary can supply the
			// digits and the name; digits are 2 when the instrument is unknown.
			var marketID = GetMarketID(exchangeID);
			var marketData = GetFuturesMarketData(data.Value, GetPriceDigits(instrumentID, marketID));
			marketData.MarketID = marketID;
			marketData.Market = exchangeID;
			marketData.StockCode = instrumentID;
			var stock = StockDictionary.GetStockByCode(instrumentID, marketID);
			marketData.StockName = stock == null ? null : stock.StockName;
			return marketData;
		}
	}
}
