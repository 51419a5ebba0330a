using Microsoft.Practices.Prism.Events;
using Quant.Common.Models;

namespace Quant.Common.Events
{
	/// <summary>
	/// 实时行情变化
	/// </summary>
	public class MarketDataChangedEvent : CompositePresentationEvent<MarketRealData>
	{
	}

	/// <summary>
	/// 分钟K线变化
	/// </summary>
	public class StockKDataChangedEvent : CompositePresentationEvent<StockKData>
	{
	}

	/// <summary>
	/// 逐笔成交
	/// </summary>
	public class StockStepTradeEvent : CompositePresentationEvent<StockStepTrade>
	{
	}

	/// <summary>
	/// 指数行情变化
	/// </summary>
	public class StockIndexDataChangedEvent : CompositePresentationEvent<StockIndexData>
	{
	}

	/// <summary>
	/// 期权行情变化
	/// </summary>
	public class OptionMarketDataChangedEvent : CompositePresentationEvent<OptionMarketData>
	{
	}

	/// <summary>
	/// 行情服务器连接状态，true为已连接
	/// </summary>
	public class MarketServerConnectedEvent : CompositePresentationEvent<bool>
	{
	}
}
