using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Quant.Common;
using Quant.Common.Models;
using Quant.Services;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// The rules the QuickOrder tab's prices, quantities, lists and settings rest on.
	/// </summary>
	[Collection("program")]
	public class QuickOrderRulesTests
	{
		private readonly StubServerFixture _fixture;

		public QuickOrderRulesTests(StubServerFixture fixture)
		{
			_fixture = fixture;
		}

		private static MarketRealData Quote()
		{
			return new MarketRealData
			{
				NPreClose = 10.20m, NDealPrice = 10.30m, NHighLimit = 11.22m, NLowLimit = 9.18m,
				BuyList = new List<TickPriceInfo> { new TickPriceInfo { Price = 10.29m }, new TickPriceInfo { Price = 10.28m }, new TickPriceInfo { Price = 0m } },
				SellList = new List<TickPriceInfo> { new TickPriceInfo { Price = 10.31m }, new TickPriceInfo { Price = 0m } }
			};
		}

		[Fact]
		public void ValidPriceTakesTheLevelFallsBackToTheLastPriceAndStaysWithinTheLimits()
		{
			var quote = Quote();
			Assert.Equal(10.28m, StockHelper.GetValidPrice(quote, 2));
			Assert.Equal(10.31m, StockHelper.GetValidPrice(quote, -1));
			Assert.Equal(10.30m, StockHelper.GetValidPrice(quote, 0));
			// Empty levels (limit up or down, or fewer levels than asked) take the last price.
			Assert.Equal(10.30m, StockHelper.GetValidPrice(quote, -2));
			Assert.Equal(10.30m, StockHelper.GetValidPrice(quote, 5));
			quote.NDealPrice = 0m;
			Assert.Equal(10.20m, StockHelper.GetValidPrice(quote, 3));
			quote.BuyList[0].Price = 12m;
			quote.SellList[0].Price = 9m;
			Assert.Equal((11.22m, 9.18m), (StockHelper.GetValidPrice(quote, 1), StockHelper.GetValidPrice(quote, -1)));
			Assert.Equal(0m, StockHelper.GetValidPrice(null, 1));
		}

		[Fact]
		public void QuantitiesRoundDownToTheLot()
		{
			Assert.Equal(300m, StockHelper.GetQuantity(1000m / 3, 100));
			Assert.Equal((0m, 0m, 7m), (StockHelper.GetQuantity(99m, 100), StockHelper.GetQuantity(-100m, 100), StockHelper.GetQuantity(7.9m, 0)));
		}

		[Fact]
		public void SettingsAreWrittenToTheSettingsFileAndReadBackKeepingTheRest()
		{
			var path = Path.Combine(Path.GetTempPath(), "quickorder-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, "{ \"MarketUser\": \"quant\", \"CustomSetting\": { \"BuyHotKey\": \"F1\" } }");
			try
			{
				CustomSetting.Load(path);
				Assert.Equal(("F1", "", 1m), (CustomSetting.BuyHotKey, CustomSetting.SellHotKey, CustomSetting.QuickBuyAmount));
				CustomSetting.SellHotKey = "Ctrl + S";
				CustomSetting.QuickRebate = 1.5m;
				CustomSetting.IsHotKeysEnabled = true;

				CustomSetting.Load(path);
				Assert.Equal(("F1", "Ctrl + S", 1.5m, true), (CustomSetting.BuyHotKey, CustomSetting.SellHotKey, CustomSetting.QuickRebate, CustomSetting.IsHotKeysEnabled));
				Assert.Equal("quant", (string)JObject.Parse(File.ReadAllText(path))["MarketUser"]);
			}
			finally
			{
				CustomSetting.Load(Path.Combine(AppContext.BaseDirectory, "settings.json"));
				File.Delete(path);
			}
		}

		[Fact]
		public void ReportsKeepTheCancelListToTheOrdersThatCanStillBeCancelled()
		{
			var orders = new ObservableCollection<StockOrder>();
			var cancels = new ObservableCollection<StockOrder>();
			var deals = new ObservableCollection<StockDeal>();
			var pager = new PageInfo(20);
			Func<string, StockOrder> order = no => new StockOrder { FundID = "F1", Ordersno = no, InOrdersno = "I1", StockCode = "600000", BsFlag = "B", OrderQuantity = 500 };
			Func<string, decimal, StockDeal> deal = (no, qty) => new StockDeal { FundID = "F1", Ordersno = "1001", MatchNo = no, MatchType = Quant.Common.Models.MatchType.CJ, StockCode = "600000", BsFlag = "B", MatchQuantity = qty };

			// Sent, then accepted under its order number: one row, cancellable once accepted and selected as the header says.
			StockHelper.AddOrderRows(new CacheResult<StockOrder> { List = new List<StockOrder> { order("0") } }, cancels, orders, pager, null, null, true);
			Assert.Empty(cancels);
			StockHelper.AddOrderRows(new CacheResult<StockOrder> { List = new List<StockOrder> { order("1001") } }, cancels, orders, pager, null, null, true);
			Assert.Equal(("1001", 1), (Assert.Single(orders).Ordersno, pager.TotalCount));
			Assert.True(Assert.Single(cancels).IsSelected);

			// A part fill keeps it cancellable; the same fill twice counts once and shows once; the rest filled removes it.
			var dealPager = new PageInfo(20);
			var batch = new CacheResult<StockDeal> { List = new List<StockDeal> { deal("M1", 200) } };
			StockHelper.AddDealRows(batch, null, cancels, orders, deals, dealPager);
			StockHelper.AddDealRows(batch, null, cancels, orders, deals, dealPager);
			Assert.Equal((200m, 1, 1), (orders[0].MatchQuantity, cancels.Count, deals.Count));
			StockHelper.AddDealRows(new CacheResult<StockDeal> { List = new List<StockDeal> { deal("M2", 300) } }, null, cancels, orders, deals, dealPager);
			Assert.Equal((500m, 0, 2, 2), (orders[0].MatchQuantity, cancels.Count, deals.Count, dealPager.TotalCount));
		}

		[Fact]
		public void AFillIsCountedOnceWhenTheOrderReportThatCarriesItComesBeforeTheDealBatch()
		{
			var orders = new ObservableCollection<StockOrder>();
			Func<StockOrder> order = () => new StockOrder { FundID = "F1", Ordersno = "2001", StockCode = "600000", BsFlag = "B", OrderQuantity = 8050 };
			var deal = new StockDeal { FundID = "F1", Ordersno = "2001", MatchNo = "M9", MatchType = Quant.Common.Models.MatchType.CJ, StockCode = "600000", BsFlag = "B", MatchQuantity = 8050 };
			StockHelper.AddOrderRows(new CacheResult<StockOrder> { List = new List<StockOrder> { order() } }, null, orders, null, null, null, false);

			// The counter's copy of the order meets the deal that came before it (SipMessager.AddStockOrder), then both batches reach the list.
			var pushed = order();
			StrategyManager.UpdateStrategyOrder(pushed, deal);
			StockHelper.AddOrderRows(new CacheResult<StockOrder> { List = new List<StockOrder> { pushed } }, null, orders, null, null, null, false);
			StockHelper.AddDealRows(new CacheResult<StockDeal> { List = new List<StockDeal> { deal } }, null, null, orders, null, null);
			Assert.Equal(8050m, Assert.Single(orders).MatchQuantity);
		}

		/// <summary>
		/// The back-end calls of the clear-position window (ClearPositionViewModel) over the holdings of the sample cash
		/// account: each row's available quantity, 1/3 of it in lots of 100, 10万 worth at the last price (the window's
		/// price with no rebate) in lots of 100 and at most the available, and the whole of every row sent with split on,
		/// past MaxOrderQuantity in pieces. The division, the cap and the price sit in the view model, which is WPF; this
		/// makes the same calls with them.
		/// </summary>
		[Fact]
		public void ClearPositionSellsAShareOrAnAmountOfEachHoldingAndSplitsTheLargestIntoPieces()
		{
			_fixture.ConnectMarketServer();
			if (AccountManager.Account.FundID != "10001234")
			{
				Assert.True(AccountManager.Login("10001234", "123456").IsSuccess);
			}
			var rows = StockManager.GetStockShare("").OrderBy(p => p.StockCode).Select(p => new StrategyStockParameter
			{
				MarketID = p.MarketID, StockCode = p.StockCode, StockName = p.StockName, BsFlag = "S", CreditType = "0", TradeType = AccountManager.Account.CreditFlag,
				Available = StockManager.GetAvailableQuantity(p.MarketID, p.StockCode, p.FundID), SelectedStock = StockDictionary.GetStockByCode(p.StockCode, p.MarketID)
			}).ToList();
			Assert.Equal(new[] { "000001", "510300", "600000" }, rows.Select(p => p.StockCode));
			Assert.Equal(new[] { 5000m, 3000000m, 20000m }, rows.Select(p => p.Available));
			Assert.Equal(new[] { 1600m, 1000000m, 6600m }, rows.Select(p => StockHelper.GetQuantity(p.Available / 3, 100)));

			var quotes = MarketManager.GetMarketData(rows.Select(p => p.SelectedStock).ToList());
			var last = rows.Select(p => quotes.Single(q => q.MarketID == p.MarketID && q.StockCode == p.StockCode).NDealPrice).ToList();
			Assert.Equal(new[] { 11.62m, 4.035m, 10.30m }, last);
			Assert.Equal(new[] { 5000m, 24700m, 9700m }, rows.Select((p, i) => Math.Min(StockHelper.GetQuantity(10 * 10000 / last[i], 100), p.Available)));

			// Sent at the high limit, so that they rest and can be cancelled.
			foreach (var row in rows)
			{
				row.OrderQuantity = row.Available;
				row.PriceSource = new PriceModel { Price = quotes.Single(q => q.MarketID == row.MarketID && q.StockCode == row.StockCode).NHighLimit };
			}
			TradeResult result = TradeHelper.BatchOrderStock("10001234", 0, 0, rows, 0, true);
			Assert.True(result.IsSuccess, string.Join(";", result.Errors));
			Assert.Equal(new[] { ("000001", 5000m), ("510300", 1000000m), ("510300", 1000000m), ("510300", 1000000m), ("600000", 20000m) },
				result.Orders.Select(p => (p.StockCode, p.OrderQuantity)));
			Assert.True(TradeHelper.CancelOrder(result.Orders).IsSuccess);
		}
	}
}
