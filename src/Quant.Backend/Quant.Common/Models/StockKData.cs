/*
 * Holds one candlestick bar for a security: market, code, name, bar time, the decimal prices
 * NOpen, NHigh, NLow and NClose, and the long totals IVolume and IValTotal.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// K线数据
	/// </summary>
	public class StockKData
	{
		public string Market { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public DateTime Time { get; set; }

		public decimal NOpen { get; set; }

		public decimal NHigh { get; set; }

		public decimal NLow { get; set; }

		public decimal NClose { get; set; }

		public long IVolume { get; set; }

		public long IValTotal { get; set; }
	}
}
