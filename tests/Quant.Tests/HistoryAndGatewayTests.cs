/*
 * Runs MdApi's history calls and TradeService's gateway calls against the StubServer that
 * StubServerFixture starts once for this class. The MdApi tests log in on the history port as
 * quant/quant123. They check that prices follow each stock's PriceDigits, that bars carry a
 * DateTime, and that a closed connection or an unknown period gives an empty list. The gateway
 * test checks that calls return 0 on success and nonzero on failure, and that a failing call
 * writes an ErrCode= text into the caller's buffer.
 */
using System.Linq;
using System.Text;
using Quant.Common.Models;
using Quant.UnifiedApi;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// MdApi over the history client library, and TradeService over the gateway client library.
	/// </summary>
	public class HistoryAndGatewayTests : IClassFixture<StubServerFixture>
	{
		/// <summary>
		/// IClassFixture gives every test of this class the same fixture, so one server and one set
		/// of ports serve them all.
		/// </summary>
		private readonly StubServerFixture _fixture;

		public HistoryAndGatewayTests(StubServerFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// The login is asserted, so each test starts from a connected MdApi or fails at this
		/// point.
		/// </summary>
		private MdApi Connect()
		{
			var api = new MdApi();
			Assert.True(api.Connect("127.0.0.1", _fixture.Server.HistoryPort, "quant", "quant123"));
			return api;
		}

		[Fact]
		public void TicksAreRoundedToEachStocksDigits()
		{
			var api = Connect();
			var stocks = new[]
			{
				new StockInfoItem { Market = "SH", StockCode = "600000", PriceDigits = 1 },
				new StockInfoItem { Market = "SH", StockCode = "510300", PriceDigits = 3 }
			};
			// 600000 is given PriceDigits 1, so its last prices come back with one decimal: 10.2
			// and 10.3.
			var ticks = api.GetTicks(StockType.沪市, stocks, "20261211092500", "20261211093003");
			Assert.Equal(new[] { 10.2m, 10.3m }, ticks.Where(p => p.InstrumentID == "600000").Select(p => p.LastPrice));
			Assert.Equal(10, ticks.First().BuyList.Count);
			api.Close();
			// After Close the same query returns an empty list, not an exception.
			Assert.Empty(api.GetTicks(StockType.沪市, stocks, "20261211092500", "20261211093003"));
		}

		[Fact]
		public void KDataComesWithDateTimeAndDigits()
		{
			var api = Connect();
			var stocks = new[] { new StockInfoItem { Market = "SH", StockCode = "600000", PriceDigits = 1 } };
			var bars = api.GetSecurityKdata(stocks, "20261211", "20261211", "1m", KdataRestoreType.不复权);
			// The first one-minute bar of 20261211 is stamped 09:31:00.
			Assert.Equal(new System.DateTime(2026, 12, 11, 9, 31, 0), bars[0].Time);
			Assert.Equal(10.3m, bars[0].NHigh);
			// Asking for the last 2 bars gives exactly 2.
			Assert.Equal(2, api.GetLastSecurityNKdata(stocks, 2, "1m", KdataRestoreType.前复权).Count);
			// "7m" is not a period the server serves, and the result is an empty list.
			Assert.Empty(api.GetSecurityKdata(stocks, "20261211", "20261211", "7m", KdataRestoreType.不复权));
		}

		[Fact]
		public void GatewayTradeCallAndItsErrors()
		{
			// One 256-character StringBuilder takes the error text of every call, and its Capacity
			// is passed as the buffer length.
			var error = new StringBuilder(256);
			Assert.Equal(0, TradeService.ConnectGateway(error, error.Capacity, "127.0.0.1", _fixture.Server.GatewayPort, "quant", "quant123"));
			var handle = System.IntPtr.Zero;
			// A wrong password gives a nonzero return. The same handle variable is then used for
			// the good login.
			Assert.NotEqual(0, TradeService.ConnectServer(ref handle, error, error.Capacity, "127.0.0.1", _fixture.Server.GatewayPort, "quant", "bad"));
			Assert.Equal(0, TradeService.ConnectServer(ref handle, error, error.Capacity, "127.0.0.1", _fixture.Server.GatewayPort, "quant", "quant123"));

			var result = new StringBuilder(2000);
			// The function number comes with comma-separated key:value parameters. On success the
			// reply is JSON that holds the custid.
			Assert.Equal(0, TradeService.DoTrade(handle, "100001", "fundid:10001234,password:123456", result, result.Capacity));
			Assert.Contains("\"custid\":\"880001234\"", result.ToString());

			// The same function with a wrong password fails, and the result buffer starts with
			// ErrCode=1002.
			Assert.NotEqual(0, TradeService.DoTrade(handle, "100001", "fundid:10001234,password:1", result, result.Capacity));
			Assert.StartsWith("ErrCode=1002", result.ToString());
			// Function 999999 is refused with ErrCode=1001, written into the same buffer.
			Assert.NotEqual(0, TradeService.DoTradeWithFixedParameter(handle, "999999", "fundid:10001234", "", result, result.Capacity));
			Assert.StartsWith("ErrCode=1001", result.ToString());

			// The handle from ConnectServer is released here.
			TradeService.DisconnectServer(handle);
		}
	}
}
