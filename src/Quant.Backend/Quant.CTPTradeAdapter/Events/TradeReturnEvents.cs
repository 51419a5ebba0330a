using Microsoft.Practices.Prism.Events;
using Quant.CTPTradeAdapter.Model;

namespace Quant.CTPTradeAdapter.Events
{
	/// <summary>
	/// 期货报单回报（报单受理、成交、撤单时各一次）
	/// </summary>
	public class OrderReturnEvent : CompositePresentationEvent<OrderInfo>
	{
	}

	/// <summary>
	/// 期货成交回报
	/// </summary>
	public class TradeReturnEvent : CompositePresentationEvent<TradeInfo>
	{
	}
}
