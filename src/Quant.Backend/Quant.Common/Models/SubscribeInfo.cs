/*
 * A plain settable record with no logic of its own. Mode is a raw byte, and IsLevel2 separates
 * level-2 subscriptions of the same code and service.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 行情订阅记录，key=market+code+serviceid+[level2]，Count为订阅次数
	/// </summary>
	public class SubscribeInfo
	{
		public string Market { get; set; }

		public string StockCode { get; set; }

		public byte Mode { get; set; }

		public int ServiceID { get; set; }

		public bool IsLevel2 { get; set; }

		public int Count { get; set; }
	}
}
