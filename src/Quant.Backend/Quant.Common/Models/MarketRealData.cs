/*
 * Holds market data shapes: a real-time quote with depth and a derived halt flag, tick-by-tick
 * trades, index and option quotes, and a server address. The depth lists start empty, so the
 * best-bid, best-ask and halt properties need no null checks unless a caller assigns null to a
 * list.
 */
using System;
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 实时行情
	/// </summary>
	public class MarketRealData
	{
		public string MarketID { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public decimal NPreClose { get; set; }

		/// <summary>
		/// 最新价
		/// </summary>
		public decimal NDealPrice { get; set; }

		public decimal NHighLimit { get; set; }

		public decimal NLowLimit { get; set; }

		/// <summary>
		/// 成交量（按单位换算后）
		/// </summary>
		public decimal IVolume { get; set; }

		/// <summary>
		/// 买档，买一在前
		/// </summary>
		public List<TickPriceInfo> BuyList { get; set; } = new List<TickPriceInfo>();

		/// <summary>
		/// 卖档，卖一在前
		/// </summary>
		public List<TickPriceInfo> SellList { get; set; } = new List<TickPriceInfo>();

		/// <summary>
		/// 买一价，没有买盘时为0
		/// </summary>
		public decimal N1BuyPrice
		{
			// With BuyList [10.01, 10.00], the best bid is 10.01. An empty list gives 0, which
			// IsStop reads as no bids.
			get { return BuyList.Count > 0 ? BuyList[0].Price : decimal.Zero; }
		}

		/// <summary>
		/// 卖一价，没有卖盘时为0
		/// </summary>
		public decimal N1SellPrice
		{
			// An empty SellList gives 0, just as an empty BuyList does for the bid side.
			get { return SellList.Count > 0 ? SellList[0].Price : decimal.Zero; }
		}

		/// <summary>
		/// 停牌：没有成交量，买卖盘都空
		/// </summary>
		public bool IsStop
		{
			// All three must be zero. A stock with no volume but a posted bid of 9.80 is not
			// treated as halted, and neither is one with volume but empty depth.
			get { return IVolume == decimal.Zero && N1BuyPrice == decimal.Zero && N1SellPrice == decimal.Zero; }
		}
	}

	/// <summary>
	/// 逐笔成交
	/// </summary>
	public class StockStepTrade
	{
		public string MarketID { get; set; }

		public string Market { get; set; }

		public string StockCode { get; set; }

		public long Time { get; set; }

		public decimal Price { get; set; }

		public long Quantity { get; set; }

		/// <summary>
		/// Amount is stored as given, not computed from Price and Quantity.
		/// </summary>
		public decimal Amount { get; set; }

		/// <summary>
		/// 买卖方向或成交类别
		/// </summary>
		public string BsFlag { get; set; }
	}

	/// <summary>
	/// 指数行情
	/// </summary>
	public class StockIndexData
	{
		public string Market { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public decimal LastIndex { get; set; }
	}

	/// <summary>
	/// 期权行情
	/// </summary>
	public class OptionMarketData
	{
		public string SecurityID { get; set; }

		public int Time { get; set; }

		public decimal PreSettlePrice { get; set; }

		public decimal PreClosePrice { get; set; }

		public decimal OpenPrice { get; set; }

		public decimal HighPrice { get; set; }

		public decimal LowPrice { get; set; }

		public decimal LastPrice { get; set; }

		public decimal HighLimit { get; set; }

		public decimal LowLimit { get; set; }

		public long TotalVolume { get; set; }

		public decimal TotalAmount { get; set; }

		public long OpenInterest { get; set; }

		public string TradingPhaseCode { get; set; }

		/// <summary>
		/// The option depth lists also start empty, like the real-time quote's lists.
		/// </summary>
		public List<TickPriceInfo> BuyList { get; set; } = new List<TickPriceInfo>();

		public List<TickPriceInfo> SellList { get; set; } = new List<TickPriceInfo>();
	}

	/// <summary>
	/// 服务器地址
	/// </summary>
	public class ServerInfo
	{
		public string Host { get; set; }

		public int Port { get; set; }

		/// <summary>
		/// 机构（期货经纪商）代码
		/// </summary>
		public string OrgID { get; set; }
	}
}
