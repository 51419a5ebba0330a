/*
 * Describes one historical tick of a contract: its prices, cumulative volume and amount, trading
 * phase, and buy and sell depth levels.
 */
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 历史Tick数据
	/// </summary>
	public class ContractTickData
	{
		/// <summary>
		/// The HHmmssSSS format of Time packs 9:30:00.500 as the integer 93000500.
		/// </summary>
		public string InstrumentID { get; set; }

		/// <summary>
		/// 时间(HHmmssSSS)
		/// </summary>
		public int Time { get; set; }

		public decimal PreClosePrice { get; set; }

		public decimal OpenPrice { get; set; }

		public decimal HighPrice { get; set; }

		public decimal LowPrice { get; set; }

		public decimal LastPrice { get; set; }

		public decimal ClosePrice { get; set; }

		public decimal HighLimitedPrice { get; set; }

		public decimal LowLimitedPrice { get; set; }

		public decimal PreSettlePrice { get; set; }

		public decimal SettlePrice { get; set; }

		public long TotalVolume { get; set; }

		public long TotalAmount { get; set; }

		public string TradingPhaseCode { get; set; }

		public List<TickPriceInfo> BuyList { get; set; }

		public List<TickPriceInfo> SellList { get; set; }
	}

	/// <summary>
	/// 买卖档位
	/// </summary>
	public class TickPriceInfo
	{
		/// <summary>
		/// Each level carries its own Index alongside its price and volume.
		/// </summary>
		public int Index { get; set; }

		public decimal Price { get; set; }

		public long Volume { get; set; }
	}
}
