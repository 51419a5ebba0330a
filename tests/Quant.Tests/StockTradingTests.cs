/*
 * Drives stock orders, cancels, holdings and limits through AccountManager, StockManager,
 * TradeHelper and StrategyManager. Results are compared with the values the StubServer keeps in
 * its Stock state. The constructor connects the market server and logs in to the cash account
 * unless that account is already logged in. One test switches to the credit account and logs back
 * in a finally block, so later tests still find the cash account. Order and deal events are
 * collected with MarketServerTests.Collect, filtered by fund. Until skips unrelated batches until
 * the one wanted arrives. Orders that cross the server's last price fill. Orders placed away from
 * it rest, and the tests cancel them so holdings return to where they were.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Services;
using Quant.Stubs;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// Stock orders, cancels, holdings and limits through the services, against the stand-in counter (StockState).
	/// </summary>
	[Collection("program")]
	public class StockTradingTests
	{
		/// <summary>
		/// The cash account that every test here trades in.
		/// </summary>
		private const string Cash = "10001234";
		private readonly StubServerFixture _fixture;

		public StockTradingTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			fixture.ConnectMarketServer();
			if (AccountManager.Account.FundID != Cash)
			{
				Assert.True(AccountManager.Login(Cash, "123456").IsSuccess);
			}
		}

		private decimal Last(string market, string code)
		{
			// Reads the last price from the server's stock state for the instrument found in its
			// data, not from the program's snapshot cache.
			return _fixture.Server.Stock.LastPrice(_fixture.Server.Data.Find(market, code));
		}

		private static StockAsset Share(string code)
		{
			// Single throws unless exactly one holding in market "1" has the code.
			return StockManager.GetStockShare("").Single(p => p.MarketID == "1" && p.StockCode == code);
		}

		/// <summary>
		/// Takes and discards items until one matches, giving up after 5 seconds. Each wait is at
		/// most 200 ms, so the deadline is checked at least that often. Batches that do not match
		/// are lost to later calls.
		/// </summary>
		private static T Until<T>(BlockingCollection<T> items, Func<T, bool> found)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while (DateTime.Now < end)
			{
				if (items.TryTake(out T item, 200) && found(item))
				{
					return item;
				}
			}
			throw new TimeoutException("nothing matching was published");
		}

		[Fact]
		public void GetStockSumGivesTheLimitsAtAPriceForACashAndACreditAccount()
		{
			StockSum sum = StockManager.GetStockSum("1", "600000", 10m, true);
			StockFundState cash = _fixture.Server.Stock.Fund(Cash);
			// AvailableBuy is the available funds divided by the price, rounded down to a lot of
			// 100. For example, 1,234,567 / 10 = 123,456.7, which gives 1234 lots and 123,400
			// shares.
			Assert.Equal(Math.Floor(cash.FundAvl / 10m / 100) * 100, sum.AvailableBuy);
			Assert.Equal(Share("600000").AvailableQuantity, sum.Available);
			// A cash account has no financing buy and no margin sell.
			Assert.Equal((0m, 0m), (sum.FinancingBuy, sum.MarginSell));
			try
			{
				// Switches to the credit account. The finally block logs back in to the cash
				// account even if an assertion fails.
				Assert.True(AccountManager.Login("20005678", "654321").IsSuccess);
				Assert.True(AccountManager.IsCreditAccount(""));
				// Credit line 1,000,000 less the debt 100,000 leaves 900,000; the margin 600,000 is the smaller: 60,000 shares at 10.
				sum = StockManager.GetStockSum("1", "600000", 10m, true);
				Assert.Equal((30000m, 50000m, 60000m, 60000m), (sum.Available, sum.AvailableBuy, sum.FinancingBuy, sum.MarginSell));
				Assert.Equal(900000m, StockManager.GetAvailableCredit("0", "20005678"));
				// With the last argument false, financing and margin come back as 0, while
				// AvailableBuy stays 50,000.
				sum = StockManager.GetStockSum("1", "600000", 10m, false);
				Assert.Equal((50000m, 0m, 0m), (sum.AvailableBuy, sum.FinancingBuy, sum.MarginSell));
			}
			finally
			{
				Assert.True(AccountManager.Login(Cash, "123456").IsSuccess);
			}
			Assert.False(AccountManager.IsCreditAccount(""));
		}

		[Fact]
		public void AnOrderCrossingTheQuoteFillsAndItsOrderAndDealArriveAndChangeTheShares()
		{
			var orders = MarketServerTests.Collect<StrategyOrdersAddedEvent, CacheResult<StockOrder>>(p => p.FundID == Cash);
			var deals = MarketServerTests.Collect<StrategyDealsAddedEvent, CacheResult<StockDeal>>(p => p.FundID == Cash);
			StockAsset before = Share("600000");
			// A buy 0.05 above the last price crosses the quote, so it fills.
			decimal price = Last("SH", "600000") + 0.05m;

			GenericResult<StockOrder> result = TradeHelper.OrderStock("0", "1", "600000", "B", price, 200, "0");
			Assert.True(result.IsSuccess, result.Error);
			string no = result.Result.Ordersno;
			// Waits for the order batch that holds the new order number, then for the deal batch.
			Until(orders, p => p.List.Any(o => o.Ordersno == no));
			StockDeal deal = Until(deals, p => p.List.Any(d => d.Ordersno == no)).List.First(d => d.Ordersno == no);
			// The deal carries the whole 200 at the order price, with the stock name filled in.
			Assert.Equal((MatchType.CJ, 200m, price, "浦发银行"), (deal.MatchType, deal.MatchQuantity, deal.MatchPrice, deal.StockName));

			// Shares bought today add to the holding but are sellable only tomorrow.
			StockAsset after = Share("600000");
			// Shares bought today raise StockQuantity by 200, and AvailableQuantity stays the
			// same.
			Assert.Equal((before.StockQuantity + 200, before.AvailableQuantity), (after.StockQuantity, after.AvailableQuantity));
			// The filled order does not appear in the order list that, in the cancel test, holds a
			// resting order.
			Assert.DoesNotContain(StrategyManager.GetStrategyOrder(-1, -1, -1, true, Cash), p => p.Ordersno == no);
		}

		[Fact]
		public void ARestingOrderCancelledComesBackAsACancelDeal()
		{
			var deals = MarketServerTests.Collect<StrategyDealsAddedEvent, CacheResult<StockDeal>>(p => p.FundID == Cash);
			decimal available = Share("600000").AvailableQuantity;
			// A sell 0.5 above the last price does not cross, so it rests.
			GenericResult<StockOrder> result = TradeHelper.OrderStock("0", "1", "600000", "S", Last("SH", "600000") + 0.5m, 100, "0");
			Assert.True(result.IsSuccess, result.Error);
			StockOrder order = StrategyManager.GetStrategyOrder(-1, -1, -1, true, Cash).Single(p => p.Ordersno == result.Result.Ordersno);
			Assert.True(order.CancelEnabled);
			// The resting sell takes its 100 shares out of the available quantity.
			Assert.Equal(available - 100, Share("600000").AvailableQuantity);

			Assert.True(TradeHelper.CancelOrder(new List<StockOrder> { order }).IsSuccess);
			StockDeal cancel = Until(deals, p => p.List.Any(d => d.Ordersno == order.Ordersno)).List.First(d => d.Ordersno == order.Ordersno);
			// The cancel comes back as a deal of type Cancelt for the full 100, and the available
			// quantity returns.
			Assert.Equal((MatchType.Cancelt, 100m), (cancel.MatchType, cancel.MatchQuantity));
			Assert.Equal(available, Share("600000").AvailableQuantity);
			// Cancelling the same order again fails with one error that mentions 已撤单.
			Assert.Contains("已撤单", Assert.Single(TradeHelper.CancelOrder(new[] { order }).Errors));
		}

		[Fact]
		public void BatchOrderStockSplitsAnOrderAboveTheMaximumIntoPieces()
		{
			var parameter = new StrategyStockParameter
			{
				MarketID = "1", StockCode = "510300", StockName = "沪深300ETF", BsFlag = "S", CreditType = "0", TradeType = "0", OrderQuantity = 2500000,
				PriceSource = new PriceModel { Price = 4.4m }
			};
			// With splitting off, 2,500,000 above the maximum is refused with a single 不能超过 error.
			Assert.Contains("不能超过", Assert.Single(TradeHelper.BatchOrderStock(Cash, 0, 0, new[] { parameter }, 0, false).Errors));

			TradeResult result = TradeHelper.BatchOrderStock(Cash, 0, 0, new[] { parameter }, 0, true);
			Assert.True(result.IsSuccess, string.Join(";", result.Errors));
			// With splitting on, the order goes out in full pieces and then the rest: 2,500,000 →
			// 1,000,000 + 1,000,000 + 500,000.
			Assert.Equal(new[] { 1000000m, 1000000m, 500000m }, result.Orders.Select(p => p.OrderQuantity));
			// The pieces rest and are cancelled, so the holding comes back for other tests.
			Assert.True(TradeHelper.CancelOrder(result.Orders).IsSuccess);
		}

		[Fact]
		public void ARejectedOrdersErrorReachesTheResultAndIsPublished()
		{
			var errors = MarketServerTests.Collect<StockOrderErrorEvent, StockOrder>(p => p.FundID == Cash && p.StockCode == "600519");
			var parameter = new StrategyStockParameter
			{
				MarketID = "1", StockCode = "600519", StockName = "贵州茅台", BsFlag = "B", CreditType = "0", TradeType = "0", OrderQuantity = 10000,
				PriceSource = new PriceModel { Price = Last("SH", "600519") }
			};
			// The result's error starts with the stock name and a full-width colon.
			Assert.Equal("贵州茅台：可用资金不足", Assert.Single(TradeHelper.BatchOrderStock(Cash, 0, 0, new[] { parameter }, 0, true).Errors));
			// The published event carries the plain error text, once. No second publish arrives
			// within 1.5 seconds.
			Assert.Equal("可用资金不足", MarketServerTests.Next(errors).Error);
			Assert.False(errors.TryTake(out _, 1500));

			// Credit type "1" on the cash account is turned down with this error text.
			GenericResult<StockOrder> result = TradeHelper.OrderStock("0", "1", "600000", "B", 10.30m, 100, "1");
			Assert.Equal((false, "普通账户不能进行融资融券交易"), (result.IsSuccess, result.Error));
		}
	}
}
