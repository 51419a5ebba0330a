using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Quant.Common.Models;

namespace Quant.Common.Events
{
	/// <summary>
	/// 程序下了一笔股票委托
	/// </summary>
	public class StrategyOrderAddedEvent : CompositePresentationEvent<StockOrder>
	{
	}

	/// <summary>
	/// 程序下了一笔期权委托
	/// </summary>
	public class OptionOrderAddedEvent : CompositePresentationEvent<OptionOrder>
	{
	}

	/// <summary>
	/// 一批股票委托回报（同一资金账号、策略号、交易号）
	/// </summary>
	public class StrategyOrdersAddedEvent : CompositePresentationEvent<CacheResult<StockOrder>>
	{
	}

	/// <summary>
	/// 一批股票成交回报（同一资金账号、策略号、交易号）
	/// </summary>
	public class StrategyDealsAddedEvent : CompositePresentationEvent<CacheResult<StockDeal>>
	{
	}

	/// <summary>
	/// 一次发布的全部股票成交回报
	/// </summary>
	public class StrategyDealsReceivedEvent : CompositePresentationEvent<List<StockDeal>>
	{
	}

	/// <summary>
	/// 策略类型为 Strategy 的一笔成交回报（副本）
	/// </summary>
	public class StrategyDealReportEvent : CompositePresentationEvent<StockDeal>
	{
	}

	/// <summary>
	/// 一批期权委托回报
	/// </summary>
	public class OptionOrdersAddedEvent : CompositePresentationEvent<CacheResult<OptionOrder>>
	{
	}

	/// <summary>
	/// 一批期权成交回报
	/// </summary>
	public class OptionDealsAddedEvent : CompositePresentationEvent<CacheResult<OptionDeal>>
	{
	}

	/// <summary>
	/// 委托或撤单失败
	/// </summary>
	public class StockOrderErrorEvent : CompositePresentationEvent<StockOrder>
	{
	}

	/// <summary>
	/// 策略日志
	/// </summary>
	public class StockLogEvent : CompositePresentationEvent<StockLog>
	{
	}

	/// <summary>
	/// 公告、交易提醒
	/// </summary>
	public class NoticeAddedEvent : CompositePresentationEvent<Notice>
	{
	}

	/// <summary>
	/// 交易消息
	/// </summary>
	public class TradingMessageEvent : CompositePresentationEvent<TradingMessage>
	{
	}

	/// <summary>
	/// 当日买卖数量
	/// </summary>
	public class TodayVolumeMessageEvent : CompositePresentationEvent<TodayVolumeMessage>
	{
	}

	/// <summary>
	/// 程序化交易动态
	/// </summary>
	public class ProcDynamicReportEvent : CompositePresentationEvent<DynamicReport>
	{
	}

	/// <summary>
	/// 顺序策略动态
	/// </summary>
	public class SequenceDynamicReportEvent : CompositePresentationEvent<DynamicReport>
	{
	}

	/// <summary>
	/// 报价策略动态
	/// </summary>
	public class QuoteDynamicReportEvent : CompositePresentationEvent<DynamicReport>
	{
	}

	/// <summary>
	/// 程序化交易下单回报
	/// </summary>
	public class ProcOrderReportEvent : CompositePresentationEvent<WapOrderReport>
	{
	}

	/// <summary>
	/// ETF套利下单回报
	/// </summary>
	public class ETFOrderReportEvent : CompositePresentationEvent<WapOrderReport>
	{
	}

	/// <summary>
	/// 程序化交易流水
	/// </summary>
	public class ProcRecordAddedEvent : CompositePresentationEvent<ProceduralRecord>
	{
	}

	/// <summary>
	/// 固收理财流水
	/// </summary>
	public class FixedFinanceRecordAddedEvent : CompositePresentationEvent<FixedFinanceRecord>
	{
	}

	/// <summary>
	/// 自动ETF申赎流水
	/// </summary>
	public class AutoETFTradeRecordAddedEvent : CompositePresentationEvent<FixedFinanceRecord>
	{
	}

	/// <summary>
	/// ETF套利行情
	/// </summary>
	public class ETFArbitrageMarketEvent : CompositePresentationEvent<ETFMarketItem>
	{
	}

	/// <summary>
	/// 风控参数变化
	/// </summary>
	public class RiskParameterChangedEvent : CompositePresentationEvent<RiskParameter>
	{
	}

	/// <summary>
	/// 交易信号
	/// </summary>
	public class TradeSignalEvent : CompositePresentationEvent<TradeSignalParam>
	{
	}

	/// <summary>
	/// 策略审批
	/// </summary>
	public class StrategyApproveEvent : CompositePresentationEvent<StrategyApproveParam>
	{
	}

	/// <summary>
	/// 调试消息（调试模式下收到的原始文本）
	/// </summary>
	public class DebugMessageAddedEvent : CompositePresentationEvent<DebugInfoItem>
	{
	}
}
