/*
 * Groups a batch of cached reports under the fund account, strategy and trade numbers they share,
 * together with an expiry time.
 */
using System;
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 一个资金账号、策略号、交易号下一批缓存的回报
	/// </summary>
	public class CacheResult<T>
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		public DateTime Expired { get; set; }

		/// <summary>
		/// 新的在前
		/// </summary>
		public List<T> List { get; set; }
	}
}
