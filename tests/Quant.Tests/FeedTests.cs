/*
 * Tests ApiService, the feed client, against the feed port of the shared StubServerFixture. Each
 * test gets a new FeedTests instance: the constructor creates and connects a session whose data
 * callback copies every push into a concurrent queue, and Dispose disconnects it. Drain reads that
 * queue back on the test thread. The tests check that repeated subscribes to one key are counted,
 * so only the first subscribe and the last unsubscribe reach the feed. They also check the stock
 * list replay, group unsubscribes, a subscribe made before connecting, and connecting again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Quant.UnifiedApi;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// ApiService over the feed client library and the stand-in feed.
	/// </summary>
	public class FeedTests : IClassFixture<StubServerFixture>, IDisposable
	{
		private readonly StubServerFixture _fixture;
		private readonly ApiService _api = new ApiService();
		/// <summary>
		/// Filled from the feed's callback and emptied by Drain on the test thread, so it must be a
		/// concurrent queue.
		/// </summary>
		private readonly ConcurrentQueue<(string Code, int ServiceId, byte[] Data)> _pushes = new ConcurrentQueue<(string, int, byte[])>();
		/// <summary>
		/// Kept in a field so the delegate stays reachable for as long as the session can call it,
		/// including by the sessions that single tests make themselves.
		/// </summary>
		private readonly SipMarketApi.ONRECEIVEDATA _onData;
		private readonly SipMarketApi.ONERRORMSG _onError = (p, e, s, d) => { };

		public FeedTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			// Copies len bytes from the pushed pointer into a managed array, so the test checks
			// its own copy after the callback has returned.
			_onData = (p, date, market, code, name, service, data, len) =>
			{
				var bytes = new byte[len];
				Marshal.Copy(data, bytes, 0, len);
				_pushes.Enqueue((code, service, bytes));
			};
			// Both must succeed before any test runs; ConnectByStatic returns 0 on success, and
			// quant/quant123 is the login the fixture's feed accepts.
			Assert.True(_api.Create("", _onData, IntPtr.Zero, _onError, IntPtr.Zero, false, false));
			Assert.Equal(0, _api.ConnectByStatic("127.0.0.1", _fixture.Server.FeedPort, "quant", "quant123", "", 0, 0, 5));
		}

		public void Dispose()
		{
			_api.Disconnect();
		}

		/// <summary>
		/// Polls every 10 ms until at least expected pushes are queued or 5 s pass, then waits 100
		/// ms more so that unwanted extra pushes also arrive and fail the caller's exact count;
		/// with expected 0 only that 100 ms wait applies.
		/// </summary>
		private List<(string Code, int ServiceId, byte[] Data)> Drain(int expected)
		{
			var deadline = DateTime.Now.AddSeconds(5);
			while (_pushes.Count < expected && DateTime.Now < deadline)
			{
				Thread.Sleep(10);
			}
			Thread.Sleep(100);
			var list = new List<(string, int, byte[])>();
			while (_pushes.TryDequeue(out var item))
			{
				list.Add(item);
			}
			return list;
		}

		[Fact]
		public void WrongLoginIsRefused()
		{
			var api = new ApiService();
			api.Create("", _onData, IntPtr.Zero, _onError, IntPtr.Zero, false, false);
			Assert.NotEqual(0, api.ConnectByStatic("127.0.0.1", _fixture.Server.FeedPort, "quant", "wrong", "", 0, 0, 5));
			Assert.False(api.IsConnected);
		}

		[Fact]
		public void OnlyTheFirstSubscribeAndTheLastUnsubscribeReachTheFeed()
		{
			_api.SubscribeByCode("SH", "600000", 0, 4);
			_api.SubscribeByCode("SH", "600000", 0, 4);
			var pushes = Drain(1);
			var push = Assert.Single(pushes);
			// service 4 is resolved per market before it is counted and sent: SH gives 9
			Assert.Equal(("600000", 9), (push.Code, push.ServiceId));
			Assert.Equal(Marshal.SizeOf<SipMarketApi.Stock_MarketDataL1>(), push.Data.Length);

			// The first unsubscribe only lowers the count for the key from 2 to 1, so the next
			// quote update is still pushed.
			_api.UnsubscribeByCode("SH", "600000", 4);
			_fixture.Server.UpdateQuote("SH", "600000", 10.31m, 35000100, 360001031m);
			Assert.Single(Drain(1));

			// The second unsubscribe lowers the count to 0 and releases the code at the feed, so
			// this update brings no push.
			_api.UnsubscribeByCode("SH", "600000", 4);
			_fixture.Server.UpdateQuote("SH", "600000", 10.30m, 35000200, 360002061m);
			Assert.Empty(Drain(0));
		}

		[Fact]
		public void SubscribeStockListReplaysEachCountedKeyOnceAndUnsubscribeAllClearsThem()
		{
			_api.SubscribeByCode("SZ", "000001", 0, 4);
			_api.SubscribeByCode("SZ", "000001", 0, 4);
			_api.SubscribeByGroup("SH", new[] { "600519", "510300" }, 0, 9);
			// The doubled 000001 subscribe gives one push and the group gives one per code: 3 in
			// all.
			Assert.Equal(3, Drain(3).Count);

			_api.SubscribeStockList();
			// The replay sends each held key once (3 pushes, not 4), and 000001's service 4 comes
			// back resolved for SZ as 6.
			var replayed = Drain(3);
			Assert.Equal(new[] { "000001", "510300", "600519" }, replayed.Select(p => p.Code).OrderBy(p => p));
			Assert.Equal(6, replayed.Single(p => p.Code == "000001").ServiceId);

			// After UnsubscribeAll nothing is replayed, and the next subscribe counts as a first
			// one again and reaches the feed.
			_api.UnsubscribeAll();
			_api.SubscribeStockList();
			Assert.Empty(Drain(0));
			_api.SubscribeByCode("SZ", "000001", 0, 4);
			Assert.Single(Drain(1));
		}

		[Fact]
		public void AGroupUnsubscribeLeavesTheCodesAnotherSubscriberHolds()
		{
			_api.SubscribeByCode("SH", "600000", 0, 4);
			_api.SubscribeByGroup("SH", new[] { "600000", "600519" }, 0, 9);
			Assert.Equal(3, Drain(3).Count);

			// Releasing the group leaves 600519 unsubscribed, while 600000 is still held by the
			// single-code subscribe, so only its update is pushed.
			_api.UnsubscribeByGroup("SH", new[] { "600000", "600519" }, 9);
			_fixture.Server.UpdateQuote("SH", "600000", 10.30m, 35000000, 360000000m);
			_fixture.Server.UpdateQuote("SH", "600519", 1512.50m, 2500000, 3775000000m);
			Assert.Equal("600000", Assert.Single(Drain(1)).Code);
		}

		[Fact]
		public void AFailedFirstSubscribeDoesNotBlockTheNext()
		{
			var api = new ApiService();
			Assert.True(api.Create("", _onData, IntPtr.Zero, _onError, IntPtr.Zero, false, false));
			// A subscribe on a session that is not connected returns nonzero; once the session is
			// connected, the same subscribe must still reach the feed as a first one.
			Assert.NotEqual(0, api.SubscribeByCode("SZ", "000001", 0, 4));
			Assert.Equal(0, api.ConnectByStatic("127.0.0.1", _fixture.Server.FeedPort, "quant", "quant123", "", 0, 0, 5));
			api.SubscribeByCode("SZ", "000001", 0, 4);
			Assert.Single(Drain(1));
			api.Destroy();
		}

		[Fact]
		public void ADisconnectedSessionConnectsAgain()
		{
			_api.Disconnect();
			// The same ApiService connects again after Disconnect, and Dispose then disconnects it
			// once more.
			Assert.Equal(0, _api.ConnectByStatic("127.0.0.1", _fixture.Server.FeedPort, "quant", "quant123", "", 0, 0, 5));
		}
	}
}
