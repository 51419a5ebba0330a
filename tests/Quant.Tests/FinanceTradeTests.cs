using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core.Utils;
using Quant.Services;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// The FinanceTrade tab's services (flows, custom settings, margin, make-up orders) against the stand-in gateway.
	/// </summary>
	[Collection("program")]
	public class FinanceTradeTests
	{
		/// <summary>
		/// Each test uses its own strategy number (9101, 9102, 9103), so records, deals and flows
		/// read back belong only to that test.
		/// </summary>
		private const string Fund = "20009012";
		private readonly StubServerFixture _fixture;

		public FinanceTradeTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			fixture.ConnectMarketServer();
			if (AccountManager.Account.FundID != Fund)
			{
				Assert.True(AccountManager.Login(Fund, "888888").IsSuccess);
			}
		}

		/// <summary>
		/// A flow of 10万 on 510900 (A, C) and 518880 (B1, B2), as the tab builds it after estimating.
		/// </summary>
		private static FixedFinanceOrder NewOrder(int strategyNo)
		{
			var stocks = new List<StockInfoItem> { StockDictionary.GetStockItem("SH.510900"), StockDictionary.GetStockItem("SH.518880") };
			// UnitBSell is left empty and UnitC gets no stock source; after the flow is started,
			// the gateway's listing gives UnitBSell 518880.
			var order = new FixedFinanceOrder
			{
				FundID = Fund, TradeType = "1", StrategyNo = strategyNo, Amount = 10,
				UnitA = new FixedFinanceUnitModel { StockSource = StockHelper.GetStockSource(stocks), PriceSource = StockHelper.GetPriceLevelSource(10), Amount = 10 },
				UnitBBuy = new FixedFinanceUnitModel { StockSource = StockHelper.GetStockSource(stocks), PriceSource = StockHelper.GetPriceLevelSource(10), Amount = 10 },
				UnitBSell = new FixedFinanceUnitModel(),
				UnitC = new FixedFinanceUnitModel { PriceSource = StockHelper.GetPriceLevelSource(10), Amount = 10 }
			};
			order.UnitA.SelectedStock = order.UnitC.SelectedStock = stocks[0];
			order.UnitBBuy.SelectedStock = stocks[1];
			Assert.True(StrategyManager.StartFinanceTrade(order).IsSuccess);
			// The flow is read back so that ID and trade numbers are the ones the gateway
			// assigned.
			return StrategyManager.GetFinanceTradeOrder(Fund, strategyNo).First();
		}

		[Fact]
		public void AStartedFlowIsListedWithItsIdThenEndedByStop()
		{
			// Collect is set up before the flow starts, so the record-added event for unit A is
			// not missed.
			var records = MarketServerTests.Collect<FixedFinanceRecordAddedEvent, FixedFinanceRecord>(p => p.StrategyNo == 9101 && p.ExecuteUnit == "A");
			var flow = NewOrder(9101);
			Assert.True(flow.ID > 0);
			Assert.True(flow.IsPause);
			// A new flow is listed paused, with four trade numbers, one for each unit.
			Assert.Equal(("510900", "518880", 4), (flow.UnitA.SelectedStock.StockCode, flow.UnitBSell.SelectedStock.StockCode, flow.TradeNoList.Count));
			var due = MarketServerTests.Next(records);
			// Amount 10 is in 万, so unit A's first due record buys 10 × 10000 = 100000.
			Assert.Equal((flow.UnitA.TradeNo, "买入", 100000m), (due.TradeNo, due.MatchTypeText, due.MatchAmount));

			Assert.True(StockApi.StopFinanceTrade(Fund, 9101, flow.ID, "1", 'f').IsSuccess);
			var stopped = StrategyManager.GetFinanceTradeOrder(Fund, 9101).First();
			Assert.Equal(flow.ID, stopped.ID);
			Assert.True(stopped.IsEnd);
			// Stopping a flow that has already ended is refused.
			Assert.False(StockApi.StopFinanceTrade(Fund, 9101, flow.ID, "1", 'f').IsSuccess);
		}

		[Fact]
		public void ACustomSettingSavedAsHexComesBackAndIsGoneAfterDelete()
		{
			// The setting is stored as the hex of its JSON text in Encoding.Default, and
			// GetCustomSettings("") reloads every setting into GlobalCache under its name.
			var hex = HexStringUtils.StringToHex("[{\"ID\":1,\"Unit\":\"A\",\"Date\":\"2026-01-05\"}]", Encoding.Default);
			Assert.True(StockApi.SaveCustomSetting(Fund, "FinanceTradeSupplyOrder", hex).IsSuccess);
			AccountManager.GetCustomSettings("");
			Assert.Equal("[{\"ID\":1,\"Unit\":\"A\",\"Date\":\"2026-01-05\"}]", HexStringUtils.HexToString((string)GlobalCache.Cache.Get("FinanceTradeSupplyOrder"), Encoding.Default));

			Assert.True(StockApi.DeleteCustomSetting(Fund, "FinanceTradeSupplyOrder").IsSuccess);
			AccountManager.GetCustomSettings("");
			// After the delete the reload leaves no entry under that name, so a cached value from
			// before does not survive.
			Assert.Null(GlobalCache.Cache.Get("FinanceTradeSupplyOrder"));
		}

		[Fact]
		public void GetAvailableMarginAndGetPayFundAnswerTheAccountsFigures()
		{
			Assert.Equal(_fixture.Server.Stock.Fund(Fund).MarginAvl, StockManager.GetAvailableMargin("0", AccountManager.GetSecuID("1", Fund), "1", "600000", Fund));
			// A security account the fund does not hold gives a margin of 0, not an error.
			Assert.Equal(0m, StockManager.GetAvailableMargin("0", "A000000000", "1", "600000", Fund));
			Assert.Equal(_fixture.Server.Stock.Fund("20005678").FinanceDebt, StockManager.GetPayFund("20005678", "0"));
		}

		[Fact]
		public void AMakeUpOrderIsFilledAndItsDealArrivesForThatFundAndStrategyThenRestoresTheFlow()
		{
			var flow = NewOrder(9102);
			// The single record on page 1 is unit A's due buy of 100000 on 510900.
			var record = StrategyManager.GetFinanceTradeRecords(Fund, 9102, flow.ID, new PageInfo(1), 0, 0).Single();
			Assert.Equal(("A", "510900", 100000m), (record.ExecuteUnit, record.StockCode, record.MatchAmount));
			var price = MarketManager.GetMarketData(record.StockCode, record.Market, 3, false).NDealPrice;
			// The quantity is GetCeilQuantity of the record's amount divided by the last deal
			// price, and the make-up order is placed at that same price.
			var quantity = StockHelper.GetCeilQuantity(record.MatchAmount / price);
			var deals = MarketServerTests.Collect<StrategyDealsAddedEvent, CacheResult<StockDeal>>(p => p.FundID == Fund && p.StrategyNo == 9102);

			// The make-up order carries unit A's trade number and strategy 9102, so the deals come
			// back tagged with that trade number.
			var result = TradeHelper.OrderStock("1", record.Market, record.StockCode, record.BsFlag, price, quantity, record.CreditType, Fund, 9102, flow.UnitA.TradeNo, true, 0, "supply");
			Assert.True(result.IsSuccess, result.Error);
			var batch = MarketServerTests.Next(deals);
			Assert.Equal((flow.UnitA.TradeNo, quantity), (batch.TradeNo, batch.List.Where(p => p.MatchType == MatchType.CJ).Sum(p => p.MatchQuantity)));

			// The restore reports the matched amount, quantity and value; a progress of 25 shows
			// one unit of four done, and the next due record is B1's.
			Assert.True(StockApi.RestoreFinanceTrade(Fund, 9102, flow.UnitA.TradeNo, 1, flow.ID, 0, "1", record.MatchAmount, quantity, price * quantity, 0, 0, 60, 0, 0, 'f').IsSuccess);
			var restored = StrategyManager.GetFinanceTradeOrder(Fund, 9102).First();
			Assert.Equal((25m, "B1"), (restored.Progress, StrategyManager.GetFinanceTradeRecords(Fund, 9102, flow.ID, 0, 0).First().ExecuteUnit));
		}

		/// <summary>
		/// B2 and C sell the same day what B1 and A bought: the sample account held nothing, so this needs T+0 ETFs.
		/// </summary>
		[Fact]
		public void AFlowOnTheSampleDataRunsThroughItsFourUnitsToFinished()
		{
			var flow = NewOrder(9103);
			var deals = MarketServerTests.Collect<StrategyDealsAddedEvent, CacheResult<StockDeal>>(p => p.FundID == Fund && p.StrategyNo == 9103);
			// Trade numbers are taken in unit order A, B1, B2, C, while each record is the first
			// due one on page 1, so the loop relies on the flow making the units due in that
			// order.
			foreach (var tradeNo in new[] { flow.UnitA.TradeNo, flow.UnitBBuy.TradeNo, flow.UnitBSell.TradeNo, flow.UnitC.TradeNo })
			{
				var record = StrategyManager.GetFinanceTradeRecords(Fund, 9103, flow.ID, new PageInfo(1), 0, 0).First();
				var price = MarketManager.GetMarketData(record.StockCode, record.Market, 3, false).NDealPrice;
				var quantity = StockHelper.GetCeilQuantity(record.MatchAmount / price);
				var result = TradeHelper.OrderStock("1", record.Market, record.StockCode, record.BsFlag, price, quantity, record.CreditType, Fund, 9103, tradeNo, true, 0, "supply");
				Assert.True(result.IsSuccess, record.ExecuteUnit + ": " + result.Error);
				Assert.Equal(quantity, MarketServerTests.Next(deals).List.Where(p => p.MatchType == MatchType.CJ).Sum(p => p.MatchQuantity));
				Assert.True(StockApi.RestoreFinanceTrade(Fund, 9103, tradeNo, 1, flow.ID, 0, "1", record.MatchAmount, quantity, price * quantity, 0, 0, 60, 0, 0, 'f').IsSuccess);
			}
			// After all four restores the flow's status text reads 已完成.
			Assert.Equal("已完成", StrategyManager.GetFinanceTradeOrder(Fund, 9103).First().StatusText);
		}
	}
}
