/*
 * Checks FuturesManager and FuturesDictionary against the fixture's futures front, using the
 * futures user and secret from ProfileSetting. The constructor points
 * ProfileSetting.FuturesServers at the fixture again for every test, because some tests swap it
 * for a dead or silent port. Login and Insert wrap TryFuturesServer and the callback of
 * OrderInsert into calls that assert success. The tests cover logging in, disconnecting and
 * logging in again, the failures for a refused and for a silent front, orders that fill and that
 * rest, and loading instruments with and without a connection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quant.Common;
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
	/// FuturesManager and FuturesDictionary over the CTP adapter, against the stand-in futures front, with the
	/// futures account, secret and keys of settings.json.
	/// </summary>
	[Collection("program")]
	public class FuturesTests
	{
		private readonly StubServerFixture _fixture;

		public FuturesTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			ProfileSetting.FuturesServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = fixture.Server.FuturesPort, OrgID = "9999" } };
		}

		private static void Login()
		{
			var result = FuturesManager.TryFuturesServer(ProfileSetting.FuturesUser, ProfileSetting.FuturesSecret);
			Assert.True(result.IsSuccess, result.Error);
		}

		private static OrderInfo Insert(string instrument, OpenCloseFlag flag, DirectionType direction, double price, int volume)
		{
			var tcs = new TaskCompletionSource<DataResult<OrderInfo>>();
			// SetResult is the callback, so OrderInsert must call it once; a second call would
			// throw on a completed task.
			FuturesManager.OrderInsert(tcs.SetResult, instrument, flag, direction, price, volume);
			Assert.True(tcs.Task.Wait(5000));
			Assert.True(tcs.Task.Result.IsSuccess, tcs.Task.Result.Error);
			return tcs.Task.Result.Result;
		}

		[Fact]
		public void TryFuturesServerLogsInAgainstAReachableFront()
		{
			Login();
			Assert.True(FuturesApi.IsLogined);
			Assert.True(ServerManager.IsFuturesServerConnected);
			Assert.Equal(_fixture.Server.FuturesPort, ServerManager.CurrentFuturesServer.Port);
		}

		[Fact]
		public void DisconnectFuturesServerEndsTheConnectionQuietlyAndTheNextLoginConnectsAgain()
		{
			Login();
			FuturesManager.DisconnectFuturesServer();
			Assert.False(ServerManager.IsFuturesServerConnected);
			System.Threading.Thread.Sleep(1500);
			Login();
		}

		[Fact]
		public void TryFuturesServerFailsWhenNoServerAnswers()
		{
			// Port 0 makes the system pick a free port, and stopping the listener leaves that port
			// with nothing listening, so the connection is refused.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ProfileSetting.FuturesServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = port, OrgID = "9999" } };

			var result = FuturesManager.TryFuturesServer(ProfileSetting.FuturesUser, ProfileSetting.FuturesSecret);
			Assert.Equal((false, "连接期货交易服务器失败"), (result.IsSuccess, result.Error));
			Assert.False(FuturesApi.IsLogined);
			// A failed try leaves no current futures server and no login behind.
			Assert.Null(ServerManager.CurrentFuturesServer);
		}

		[Fact]
		public void TryFuturesServerFailsAndDisconnectsWhenAuthenticationIsNotAnswered()
		{
			FuturesManager.DisconnectFuturesServer();
			System.Threading.Thread.Sleep(1500);
			// A front that takes the connection and answers nothing.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				ProfileSetting.FuturesServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, OrgID = "9999" } };
				// The last argument, 1, is passed to TryFuturesServer here; the call reports the
				// timeout and leaves the server disconnected.
				var result = FuturesManager.TryFuturesServer(ProfileSetting.FuturesUser, ProfileSetting.FuturesSecret, 1);
				Assert.Equal((false, "连接期货交易服务器超时", false), (result.IsSuccess, result.Error, ServerManager.IsFuturesServerConnected));
			}
			finally
			{
				// Disconnects even when the assertions fail, so later tests do not inherit the
				// half-open connection.
				FuturesManager.DisconnectFuturesServer();
				listener.Stop();
			}
		}

		[Fact]
		public void AnOrderThatCrossesTheQuoteFillsAndItsTradeIsPublished()
		{
			Login();
			var trades = MarketServerTests.Collect<TradeReturnEvent, TradeInfo>(p => p.InstrumentID == "rb2701");
			// The position before the order is read so the check holds whatever lots earlier tests
			// left: held + 2.
			var before = FuturesManager.SyncQueryPosition("rb2701");
			// The buy at 3216 crosses the front's quote, so both lots fill at 3216.
			var order = Insert("rb2701", OpenCloseFlag.Open, DirectionType.Buy, 3216, 2);

			var trade = MarketServerTests.Next(trades);
			Assert.Equal((order.OrderSysID, DirectionType.Buy, OpenCloseFlag.Open, 3216m, 2), (trade.OrderSysID, trade.Direction, trade.OpenCloseFlag, trade.TradePrice, trade.TradeQuantity));
			var longs = (ObservableCollection<PositionInfo>)FuturesManager.SyncQueryPosition("rb2701").Result;
			var held = ((ObservableCollection<PositionInfo>)before.Result).Where(p => p.Direction == DirectionType.Buy).Sum(p => p.Position);
			Assert.Equal(held + 2, longs.Single(p => p.Direction == DirectionType.Buy).Position);
		}

		[Fact]
		public void AnOrderThatDoesNotCrossRestsUntilSyncCancelOrderCancelsIt()
		{
			Login();
			// A sell at 4030.2 does not cross, so the order rests with status 未成交.
			var order = Insert("IF2612", OpenCloseFlag.Open, DirectionType.Sell, 4030.2, 1);
			Assert.Equal("未成交", order.OrderStatus);

			var cancel = new CancelOrderParameter { InstrumentID = order.InstrumentID, ExchangeID = order.ExchangeID, OrderSysID = order.OrderSysID, ActionFlag = ActionFlag.Delete, OrderRef = order.OrderRef };
			var result = FuturesManager.SyncCancelOrder(cancel);
			Assert.True(result.IsSuccess, result.Error);
			Assert.Equal(FuturesOrderStatus.Cancelled, _fixture.Server.Futures.Orders(ProfileSetting.FuturesUser).Single(p => p.OrderSysID == order.OrderSysID).Status);
			// A second cancel of the same order fails with a message naming its order number.
			Assert.StartsWith("报单编号：" + order.OrderSysID + " 撤单失败。原因：报单已成交或已撤销", FuturesManager.SyncCancelOrder(cancel).Error);
		}

		[Fact]
		public void InitFuturesInstrumentsFillsTheDictionaryAndTheIndexFuturesMap()
		{
			// Connects the market server if it is not already connected, and logs in to futures,
			// before loading the instruments.
			ProfileSetting.MarketServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = _fixture.Server.FeedPort } };
			if (!ServerManager.IsMarketServerConnected)
			{
				Assert.True(ServerManager.ConnectMarketServer());
			}
			Login();
			Assert.True(Task.Run(FuturesDictionary.InitFuturesInstruments).Wait(10000));

			// The front lists two instruments; IF2612 has multiplier 300, tick 0.1 and exchange
			// CFFEX.
			Assert.Equal(new[] { "IF2612", "rb2701" }, FuturesDictionary.FuturesInstrumentsDic.Keys.OrderBy(p => p));
			Assert.Equal((300, 0.1m, "CFFEX"), (FuturesDictionary.FuturesInstrumentsDic["IF2612"].VolumeMultiple, FuturesDictionary.FuturesInstrumentsDic["IF2612"].PriceTick, FuturesDictionary.FuturesInstrumentsDic["IF2612"].ExchangeID));
			Assert.Equal("IF2612", FuturesDictionary.FutureIndexInstrumentsList.Single().InstrumentID);
			var index = FuturesDictionary.StockFutureIndexDic.Single();
			// IF2612 is the only index future and is mapped to SH 000300.
			Assert.Equal(("SH", "000300", "IF2612"), (index.Key.Market, index.Key.StockCode, index.Value.Single().InstrumentID));
		}

		[Fact]
		public void InitFuturesInstrumentsReturnsWhenTheQueryFails()
		{
			// With no futures connection the instrument query fails; InitFuturesInstruments must
			// still return within 5 s and leave the cleared dictionary empty.
			FuturesManager.DisconnectFuturesServer();
			FuturesDictionary.FuturesInstrumentsDic.Clear();
			Assert.True(Task.Run(FuturesDictionary.InitFuturesInstruments).Wait(5000));
			Assert.Empty(FuturesDictionary.FuturesInstrumentsDic);
		}
	}
}
