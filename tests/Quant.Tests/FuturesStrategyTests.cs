using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.CTPTradeAdapter.Events;
using Quant.CTPTradeAdapter.Model;
using Quant.Futures;
using Quant.Services;
using Quant.Stubs;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// The two futures strategies as the program joins them: quotes from the stand-in feed, orders through
	/// FuturesManager to the stand-in futures front, the stock fund through the gateway, logs by StockLogEvent.
	/// </summary>
	[Collection("program")]
	public class FuturesStrategyTests
	{
		private readonly StubServerFixture _fixture;

		public FuturesStrategyTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			ProfileSetting.FuturesServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = fixture.Server.FuturesPort, OrgID = "9999" } };
			fixture.ConnectMarketServer();
			var login = FuturesManager.TryFuturesServer(ProfileSetting.FuturesUser, ProfileSetting.FuturesSecret);
			Assert.True(login.IsSuccess, login.Error);
		}

		/// <summary>
		/// The strategies subscribe with ThreadOption.UIThread; made where no SynchronizationContext is current,
		/// those handlers run on the publisher's thread, as the UI thread would run them, without the test runner's
		/// context in between.
		/// </summary>
		private static T Create<T>(Func<T> create)
		{
			var context = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(null);
			try
			{
				return create();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		/// <summary>
		/// Pushes a quote through the stand-in feed and waits until the program has published it.
		/// </summary>
		private void Quote(string market, string code, decimal last)
		{
			var quotes = MarketServerTests.Collect<MarketDataChangedEvent, MarketRealData>(p => p.StockCode == code && p.NDealPrice == last);
			_fixture.Server.UpdateQuote(market, code, last, 90000, last * 90000);
			MarketServerTests.Next(quotes);
		}

		/// <summary>
		/// The strategy's logs up to and including the one with the given content.
		/// </summary>
		private static List<string> LogsUntil(BlockingCollection<StockLog> logs, string content, int milliseconds = 10000)
		{
			var seen = new List<string>();
			var until = DateTime.Now.AddMilliseconds(milliseconds);
			while (!seen.Contains(content))
			{
				Assert.True(logs.TryTake(out var log, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)), "no log \"" + content + "\" after: " + string.Join(" | ", seen));
				Assert.False(log.IsError, log.Content + " " + log.Remark);
				seen.Add(log.Content);
			}
			return seen;
		}

		[Fact]
		public void ACombinationTradeWhosePriceConditionHoldsFillsBothLegsAndReachesItsGoal()
		{
			var logs = MarketServerTests.Collect<StockLogEvent, StockLog>(p => p.StrategyNo == 901);
			var trades = MarketServerTests.Collect<TradeReturnEvent, TradeInfo>(p => p.InstrumentID == "rb2701" || p.InstrumentID == "IF2612");
			var position = new OrderParameter { InstrumentID = "rb2701", Direction = DirectionType.Buy, OpenCloseFlag = OpenCloseFlag.Open, PriceLevel = 0 };
			var extension = new OrderParameter { InstrumentID = "IF2612", Direction = DirectionType.Sell, OpenCloseFlag = OpenCloseFlag.Open, PriceLevel = 0 };
			// IF2612 last minus rb2701 last must be above 799.5; each leg at its last price, so both cross at once.
			var trade = Create(() => new FuturesCombinationTrade(position, extension, "0", "0", ">", 799.5m, 1, 1, 901));
			Quote("SHFE", "rb2701", 3220m);
			Quote("CFFEX", "IF2612", 4020m);

			trade.StartCombinationOrder();
			var seen = LogsUntil(logs, "目标达成，停止监控");

			var first = MarketServerTests.Next(trades);
			var second = MarketServerTests.Next(trades);
			Assert.Equal(("rb2701", DirectionType.Buy, OpenCloseFlag.Open, 3220m, 1), (first.InstrumentID, first.Direction, first.OpenCloseFlag, first.TradePrice, first.TradeQuantity));
			Assert.Equal(("IF2612", DirectionType.Sell, OpenCloseFlag.Open, 4020m, 1), (second.InstrumentID, second.Direction, second.OpenCloseFlag, second.TradePrice, second.TradeQuantity));
			Assert.Equal(new[]
			{
				"开始监控...",
				"开始第1轮下单",
				"第1轮第1腿，合约代码：rb2701，报单方向：买入开仓，报单数量：1，报单价格：3220，开始报单",
				"合约代码：rb2701 报单成功，报单编号：" + first.OrderSysID + "，开始检查成交",
				"第1轮第1腿，合约代码：rb2701 成交1手",
				"第1轮第2腿，合约代码：IF2612，报单方向：卖出开仓，报单数量：1，报单价格：4020，开始报单",
				"合约代码：IF2612 报单成功，报单编号：" + second.OrderSysID + "，开始检查成交",
				"第1轮第2腿，合约代码：IF2612 成交1手",
				"第1轮下单成功",
				"目标达成，停止监控"
			}, seen);
			Assert.Equal("监控期间成交1组", MarketServerTests.Next(logs).Content);
		}

		[Fact]
		public void ACombinationLegCancelledAfterAPartFillIsPlacedAgainForTheRestOnly()
		{
			var logs = MarketServerTests.Collect<StockLogEvent, StockLog>(p => p.StrategyNo == 903);
			// Two lots a round; the first leg buys 1.00 under the last price, so it rests until the test fills one lot.
			var position = new OrderParameter { InstrumentID = "rb2701", Direction = DirectionType.Buy, OpenCloseFlag = OpenCloseFlag.Open, PriceLevel = 0, PriceFloat = -100 };
			var extension = new OrderParameter { InstrumentID = "IF2612", Direction = DirectionType.Sell, OpenCloseFlag = OpenCloseFlag.Open, PriceLevel = 0 };
			var trade = Create(() => new FuturesCombinationTrade(position, extension, "0", "0", ">", 799.5m, 2, 2, 903));
			Quote("SHFE", "rb2701", 3220m);
			Quote("CFFEX", "IF2612", 4020m);

			trade.StartCombinationOrder();
			Func<string, string> until = start =>
			{
				string content;
				while (!(content = MarketServerTests.Next(logs, 20000).Content).StartsWith(start))
				{
				}
				return content;
			};
			until("合约代码：rb2701 报单成功");
			Func<FuturesOrder> resting = () => _fixture.Server.Futures.Orders(ProfileSetting.FuturesUser).Single(p => p.OrderRef.EndsWith("_903") && p.Status == FuturesOrderStatus.Resting);
			_fixture.Server.Futures.FillPart(resting().OrderSysID, 1);
			var again = until("第1轮第1腿，合约代码：rb2701，报单方向");
			until("合约代码：rb2701 报单成功");
			trade.StopCombinationOrder();
			_fixture.Server.Futures.CancelOrder(ProfileSetting.FuturesUser, resting().OrderSysID);
			Assert.Equal("第1轮第1腿，合约代码：rb2701，报单方向：买入开仓，报单数量：1，报单价格：3219，开始报单", again);
		}

		[Fact]
		public void ADynamicTradeAboveItsThresholdSendsItsOrderAndLogsTheFill()
		{
			if (AccountManager.Account.FundID != "10001234")
			{
				Assert.True(AccountManager.Login("10001234", "123456").IsSuccess);
			}
			var logs = MarketServerTests.Collect<StockLogEvent, StockLog>(p => p.StrategyNo == 902);
			var trades = MarketServerTests.Collect<TradeReturnEvent, TradeInfo>(p => p.InstrumentID == "IF2612");
			// The stock value in IF2612 contracts at the index's 4000 points: 300 × 4000 per contract.
			var contracts = Math.Round(StockManager.GetStockFund().StockValue / (300 * 4000m), 2);
			var volume = (int)Math.Floor(contracts);
			Assert.True(contracts > 1, "stock value too small for one contract");
			var instrument = new InstrumentInfo { InstrumentID = "IF2612", ExchangeID = "CFFEX", VolumeMultiple = 300, PriceTick = 0.2m };
			var up = new OrderParameter { InstrumentID = "IF2612", Direction = DirectionType.Buy, OpenCloseFlag = OpenCloseFlag.Open, Quantity = volume, PriceLevel = 0 };
			var down = new OrderParameter { InstrumentID = "IF2612", Direction = DirectionType.Sell, OpenCloseFlag = OpenCloseFlag.Close, Quantity = volume, PriceLevel = 0 };
			// Above 1 contract it buys; once bought, the remainder lies between -1 and 1 and it stops.
			var dynamic = Create(() => new FuturesDynamicTrade(StockDictionary.GetStockItem("SH.000300"), instrument, up, down, 1, -1, false, 0, 902));
			var indexes = MarketServerTests.Collect<StockIndexDataChangedEvent, StockIndexData>(p => p.StockCode == "000300" && p.LastIndex == 4000m);
			_fixture.Server.UpdateQuote("SH", "000300", 4000m, 12600000000, 262000000000m);
			MarketServerTests.Next(indexes);
			Quote("CFFEX", "IF2612", 4018.6m);

			dynamic.Start();
			var seen = LogsUntil(logs, "调仓结束,停止监控");

			var trade = MarketServerTests.Next(trades);
			Assert.Equal((DirectionType.Buy, OpenCloseFlag.Open, 4018.6m, volume), (trade.Direction, trade.OpenCloseFlag, trade.TradePrice, trade.TradeQuantity));
			Assert.Equal(new[]
			{
				"开始监控...",
				$"折合合约份数 {contracts} 大于 1 份，合约代码：IF2612，报单方向：买入开仓，报单数量：{volume}，报单价格：4018.6，开始报单",
				"合约代码：IF2612 报单成功，报单编号：" + trade.OrderSysID + "，开始检查成交",
				$"合约代码：IF2612，报单编号：{trade.OrderSysID} 成交！成交编号：{trade.TradeID},成交数量{volume}，成交价格4018.6",
				"继续监控...",
				"调仓结束,停止监控"
			}, seen);
		}
	}
}
