/*
 * Sends trade reports to SipMessager as raw UTF-8 messages that the server pushes to every feed
 * client on market 0. The tests then read the events that come out. Report builds the two-layer
 * format used here, with outer keys and an inner JSON object escaped as the string value of
 * strMsg. The inner object always names fund 30001, strategy 7 and trade 12. The tests cover a
 * trade's deals and orders each arriving as one batch, a deal that arrives before its order, a
 * repeated rejection logged once, and an algorithmic message read both as JSON and as key=value
 * pairs.
 */
using System.Linq;
using System.Text;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Services;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// Trade reports pushed on the feed (market 0) as SipMessager receives them.
	/// </summary>
	[Collection("program")]
	public class TradeMessageTests
	{
		private readonly StubServerFixture _fixture;

		public TradeMessageTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			// Reports come over the feed connection, so the market server must be connected before
			// anything is pushed.
			fixture.ConnectMarketServer();
		}

		private void Push(int serviceId, string message)
		{
			// Market 0 with an empty market and code, on the given service.
			_fixture.Server.PushToAll(0, "", "", serviceId, Encoding.UTF8.GetBytes(message));
		}

		/// <summary>
		/// A report of fund 30001, strategy 7, trade 12: the outer keys, and the details as escaped JSON.
		/// </summary>
		private static string Report(string outer, string fields)
		{
			// Only the inner fields are escaped. For example "\"nOrderQty\":500" becomes
			// \"nOrderQty\":500, so it sits inside the strMsg string, while outer goes in as raw
			// JSON.
			return "{" + outer + ",\"strMsg\":\"{\\\"nCounterType\\\":1,\\\"strStrategyType\\\":\\\"Strategy\\\",\\\"strFundid\\\":\\\"30001\\\",\\\"nStrategyno\\\":7,\\\"nTradeno\\\":12," + fields.Replace("\"", "\\\"") + "}\"}";
		}

		[Fact]
		public void DealsAndOrdersOfOneTradeComeOutInOneBatchEachAndAnEarlyDealIsMatched()
		{
			var orders = MarketServerTests.Collect<StrategyOrdersAddedEvent, CacheResult<StockOrder>>(p => p.FundID == "30001");
			var deals = MarketServerTests.Collect<StrategyDealsAddedEvent, CacheResult<StockDeal>>(p => p.FundID == "30001");
			// Two deals (interface 3) are pushed before the order (interface 2, message type 1)
			// that they belong to.
			Push(1, Report("\"nInterfaceNo\":3", "\"strOrdersno\":\"1001\",\"strMatchno\":\"M1\",\"nMatchType\":0,\"strMarket\":\"1\",\"strStkCode\":\"600000\",\"strBsflag\":\"B\",\"dMatchPrice\":10.3,\"nMatchQty\":300,\"dMatchAmt\":3090"));
			Push(1, Report("\"nInterfaceNo\":3", "\"strOrdersno\":\"1001\",\"strMatchno\":\"M2\",\"nMatchType\":0,\"strMarket\":\"1\",\"strStkCode\":\"600000\",\"strBsflag\":\"B\",\"dMatchPrice\":10.3,\"nMatchQty\":200,\"dMatchAmt\":2060"));
			Push(1, Report("\"nInterfaceNo\":2,\"nMsgType\":1", "\"strOrdersno\":\"1001\",\"strInOrdersno\":\"5001\",\"strMarket\":\"1\",\"strStkCode\":\"600000\",\"strStkName\":\"浦发银行\",\"strBsflag\":\"B\",\"dOrderPrice\":10.3,\"nOrderQty\":500"));

			var dealBatch = MarketServerTests.Next(deals);
			// Both deals come out together as one batch of 2, tagged with strategy 7 and trade 12.
			Assert.Equal((7, 12, 2), (dealBatch.StrategyNo, dealBatch.TradeNo, dealBatch.List.Count));
			var orderBatch = MarketServerTests.Next(orders);
			var order = Assert.Single(orderBatch.List);
			Assert.Equal(("1001", 500m), (order.Ordersno, order.OrderQuantity));
			// Once the order has arrived, every deal in the batch is marked as matched to it.
			Assert.All(dealBatch.List, p => Assert.True(p.IsMatched));
		}

		[Fact]
		public void ARejectedOrderIsLoggedOnceHoweverOftenItRepeats()
		{
			var logs = MarketServerTests.Collect<StockLogEvent, StockLog>(p => p.IsError && p.TradeNo == 13);
			// A rejection: message type 2 with nErrorCode -1 and an error text, for trade 13.
			var rejected = "{\"nInterfaceNo\":2,\"nMsgType\":2,\"strMsg\":\"{\\\"nCounterType\\\":1,\\\"strFundid\\\":\\\"30001\\\",\\\"nStrategyno\\\":7,\\\"nTradeno\\\":13,\\\"strOrdersno\\\":\\\"0\\\",\\\"strInOrdersno\\\":\\\"5002\\\",\\\"strMarket\\\":\\\"1\\\",\\\"strStkCode\\\":\\\"600000\\\",\\\"strBsflag\\\":\\\"B\\\",\\\"dOrderPrice\\\":10.3,\\\"nOrderQty\\\":100,\\\"nErrorCode\\\":-1,\\\"strErrMsg\\\":\\\"资金不足\\\"}\"}";
			Push(1, rejected);
			// The same rejection is pushed twice.
			Push(1, rejected);
			Assert.Contains("资金不足", MarketServerTests.Next(logs).Content);
			// Only one error log is published within 1.5 seconds.
			Assert.False(logs.TryTake(out _, 1500));
		}

		[Fact]
		public void AnAlgorithmicMessageIsReadAsJsonAndAsKeyValuePairs()
		{
			var reports = MarketServerTests.Collect<SequenceDynamicReportEvent, DynamicReport>(p => p.StrategyNo == 9);
			// On service 2 a message can be a JSON object.
			Push(2, "{\"strategytype\":\"Sequence\",\"nInterfaceNo\":101,\"strFundid\":\"30001\",\"nStrategyno\":9,\"dProgress\":45.5}");
			var report = MarketServerTests.Next(reports);
			Assert.Equal(("30001", 45.5m), (report.FundID, report.Progress));
			// The same message also works as semicolon-separated key=value pairs, and dProgress 50
			// is read as 50.
			Push(2, "strategytype=Sequence;nInterfaceNo=101;strFundid=30001;nStrategyno=9;dProgress=50");
			Assert.Equal(50m, MarketServerTests.Next(reports).Progress);
		}
	}
}
