/*
 * A trade signal message that carries a list of basket entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quant.Common.Models
{
	/// <summary>
	/// 交易信号（MessageType 5），整条消息即其JSON
	/// </summary>
	public class TradeSignalParam : BaseEntity
	{
		/// <summary>
		/// The list starts out empty, and when it is null the property is left out of the
		/// serialized JSON.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<BasketInfo> BasketInfos { get; set; } = new List<BasketInfo>();
	}
}
