/*
 * Tests the program's static market path: the code table in StockDictionary, snapshots from
 * MarketManager, and pushes that GlobalCache.MdApi turns into Prism events. ServerManager,
 * StockDictionary, GlobalCache and the event aggregator are static and shared, so every class in
 * the "program" collection runs one at a time on one StubServerFixture. Each constructor makes
 * sure the market server is connected. Collect subscribes a BlockingCollection to an event so a
 * test can wait on it with Next. These subscriptions are never removed, so each test filters for
 * its own codes. The push tests subscribe by code, read what arrives and end with UnsubscribeAll.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Framework;
using Quant.Services;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// DisableParallelization keeps the classes of this collection from running at the same time.
	/// ICollectionFixture shares one fixture among all of them.
	/// </summary>
	[CollectionDefinition("program", DisableParallelization = true)]
	public class ProgramCollection : ICollectionFixture<StubServerFixture>
	{
	}

	/// <summary>
	/// The program's market server connection (ServerManager, StockDictionary, MarketManager,
	/// SipMessager) against the stand-in feed.
	/// </summary>
	[Collection("program")]
	public class MarketServerTests
	{
		private readonly StubServerFixture _fixture;

		public MarketServerTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			// xUnit builds a new instance for each test, so this runs before every test. It only
			// connects when ServerManager reports no connection.
			fixture.ConnectMarketServer();
		}

		/// <summary>
		/// Collects what the event publishes, as the program's subscribers do.
		/// </summary>
		public static BlockingCollection<T> Collect<TEvent, T>(Predicate<T> filter = null) where TEvent : CompositePresentationEvent<T>, new()
		{
			// The collection is unbounded, so publishes queue up until a test takes them.
			var items = new BlockingCollection<T>();
			// PublisherThread runs Add on the thread that publishes. Passing true keeps the
			// subscription alive after this method returns. A null filter lets every payload
			// through.
			ServiceProvider.GetEvent<TEvent>().Subscribe(items.Add, ThreadOption.PublisherThread, true, filter);
			return items;
		}

		public static T Next<T>(BlockingCollection<T> items, int milliseconds = 5000)
		{
			// Waits up to milliseconds (5 seconds by default) and fails the test with this message
			// if nothing arrives.
			Assert.True(items.TryTake(out var item, milliseconds), "nothing was published");
			return item;
		}

		[Fact]
		public void DictionaryIsLoadedFromTheCodeTableWithEachStocksDigits()
		{
			// Stocks are keyed as market.code, and each carries its own PriceDigits from the code
			// table. 600000 has 2 and 510300 has 3.
			Assert.Equal(2, StockDictionary.GetStockItem("SH.600000").PriceDigits);
			Assert.Equal(3, StockDictionary.GetStockItem("SH.510300").PriceDigits);
			Assert.Equal(StockType.指数, StockDictionary.GetStockByCode("399001", "2").StockType);
			// A futures contract is found by its bare code and reports market CFFEX.
			Assert.Equal("CFFEX", StockDictionary.GetStockItem("IF2612").Market);
			Assert.Equal("600519", StockDictionary.GetStockByName("贵州茅台").StockCode);
			// A key missing from the table gives null.
			Assert.Null(StockDictionary.GetStockItem("SH.999999"));
		}

		[Fact]
		public void SnapshotsComeThroughTheFeed()
		{
			var data = MarketManager.GetMarketData(StockDictionary.GetStockItem("SH.510300"), true);
			Assert.Equal((4.035m, 4.034m, 8200000m), (data.NDealPrice, data.BuyList[0].Price, data.IVolume));
			Assert.Equal(3415.66m, MarketManager.GetIndexData("000001", "SH", false).LastIndex);
			Assert.Equal(4401.2m, MarketManager.GetFuturesMarketData("IF2612", "CFFEX", false).NHighLimit);
			// A stock the feed does not know gives a null snapshot.
			Assert.Null(MarketManager.GetMarketData(new StockInfoItem { Market = "SH", StockCode = "999999" }, false));
		}

		[Fact]
		public void SubscribedPushesReachTheirEvents()
		{
			// One collection serves both the stock and the futures push, so the filter lets both
			// codes through.
			var quotes = Collect<MarketDataChangedEvent, MarketRealData>(p => p.StockCode == "600000" || p.StockCode == "IF2612");
			var indexes = Collect<StockIndexDataChangedEvent, StockIndexData>(p => p.StockCode == "399001");
			GlobalCache.MdApi.SubscribeByCode("SH", "600000", 0, 4);
			var quote = Next(quotes);
			// The pushed quote carries both the market code "SH" and the market ID "1", along with
			// the stock name.
			Assert.Equal(("SH", "1", "浦发银行", 10.30m, 10.20m, 11.22m), (quote.Market, quote.MarketID, quote.StockName, quote.NDealPrice, quote.NPreClose, quote.NHighLimit));
			Assert.Equal(350000m, quote.IVolume);

			GlobalCache.MdApi.SubscribeByCode("CFFEX", "IF2612", 0, 4);
			var futures = Next(quotes);
			Assert.Equal(("CFFEX", "IF2612", 4021.4m), (futures.Market, futures.StockCode, futures.NDealPrice));
			GlobalCache.MdApi.SubscribeByCode("SZ", "399001", 0, 0);
			Assert.Equal(10901.78m, Next(indexes).LastIndex);
			// Unsubscribing here keeps these pushes out of later tests.
			GlobalCache.MdApi.UnsubscribeAll();
		}

		[Fact]
		public void StepTradesOptionAndHKQuotesReachTheirEventsWithTheDataValues()
		{
			var trades = Collect<StockStepTradeEvent, StockStepTrade>();
			var options = Collect<OptionMarketDataChangedEvent, OptionMarketData>();
			var hk = Collect<MarketDataChangedEvent, MarketRealData>(p => p.Market == "HK");
			// service 1: step trades, the last tick of ticks.csv less the one before it
			GlobalCache.MdApi.SubscribeByCode("SH", "600000", 0, 1);
			var sh = Next(trades);
			// Amount is price times quantity: 10.30 × 10,000,000 = 103,000,000.
			Assert.Equal(("600000", 10.30m, 10000000L, 103000000m, "B"), (sh.StockCode, sh.Price, sh.Quantity, sh.Amount, sh.BsFlag));
			GlobalCache.MdApi.SubscribeByCode("SZ", "000001", 0, 1);
			var sz = Next(trades);
			// Here 11.62 × 50,000 = 581,000.
			Assert.Equal(("000001", 11.62m, 50000L, 581000m), (sz.StockCode, sz.Price, sz.Quantity, sz.Amount));

			GlobalCache.MdApi.SubscribeByCode("SHOP", "10009001", 0, 4);
			var option = Next(options);
			Assert.Equal(("10009001", 0.09m, 0.0852m, 0.0899m, 120000L), (option.SecurityID, option.LastPrice, option.PreSettlePrice, option.BuyList[0].Price, option.OpenInterest));
			GlobalCache.MdApi.SubscribeByCode("HK", "00700", 0, 4);
			// The filter on Market "HK" keeps out other MarketRealData pushes that are still
			// subscribed.
			var quote = Next(hk);
			Assert.Equal(("00700", 385.6m, 380m, 15600000m, 385.4m), (quote.StockCode, quote.NDealPrice, quote.NPreClose, quote.IVolume, quote.BuyList[0].Price));
			GlobalCache.MdApi.UnsubscribeAll();
		}

		[Fact]
		public void NothingIsPublishedWhileTheMarketServerIsDisconnected()
		{
			var quotes = Collect<MarketDataChangedEvent, MarketRealData>(p => p.StockCode == "600519");
			GlobalCache.MdApi.SubscribeByCode("SH", "600519", 0, 9);
			Next(quotes);
			// Clearing IsConnected makes the program act as disconnected, while the server keeps
			// its socket.
			GlobalCache.MdApi.IsConnected = false;
			// The server's quote for 600519 changes while the program is disconnected, and nothing
			// is published within 500 ms.
			_fixture.Server.UpdateQuote("SH", "600519", 1513m, 2500100, 3775151300m);
			Assert.False(quotes.TryTake(out _, 500));

			// After reconnecting, the subscription is served again and the next publish carries
			// the updated price 1513.
			Assert.True(ServerManager.ConnectMarketServer());
			Assert.Equal(1513m, Next(quotes).NDealPrice);
			GlobalCache.MdApi.UnsubscribeAll();
		}
	}
}
