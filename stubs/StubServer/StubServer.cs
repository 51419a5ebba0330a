// Stand-in for the program's outside servers (market feed, history feed, trade gateway, CTP futures front) in one loopback process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Quant.Stubs
{
	public class StubServer : IDisposable
	{
		private readonly object _lock = new object();
		private readonly List<TcpListener> _listeners = new List<TcpListener>();
		private readonly HashSet<TcpClient> _clients = new HashSet<TcpClient>();
		private bool _disposed;

		public readonly MarketData Data;
		public readonly FeedService Feed;
		public readonly HistoryService History;
		public readonly GatewayService Gateway;
		public readonly FuturesState Futures;
		public readonly StockState Stock;
		private readonly FuturesFront _futuresFront;

		public int FeedPort { get; private set; }
		public int HistoryPort { get; private set; }
		public int GatewayPort { get; private set; }
		public int FuturesPort { get; private set; }

		public StubServer(string dataDir)
		{
			Data = new MarketData(dataDir);
			Feed = new FeedService(Data);
			History = new HistoryService(Data);
			Futures = new FuturesState(dataDir, Data);
			Gateway = new GatewayService(Data);
			_futuresFront = new FuturesFront(Futures);
			new GatewayFutures(this);
			Stock = new StockState(this, dataDir);
			new GatewayStock(this);
			new GatewayFinance(this);
		}

		public void Start(int feedPort = 0, int historyPort = 0, int gatewayPort = 0, int futuresPort = 0)
		{
			FeedPort = Listen(feedPort, Feed.Serve);
			HistoryPort = Listen(historyPort, History.Serve);
			GatewayPort = Listen(gatewayPort, Gateway.Serve);
			FuturesPort = Listen(futuresPort, _futuresFront.Serve);
		}

		public void PushToAll(int marketId, string code, string name, int serviceId, byte[] data)
		{
			Feed.PushToAll(marketId, code, name, serviceId, data);
		}

		public void UpdateQuote(string market, string code, decimal last, long volume, decimal amount)
		{
			Feed.UpdateQuote(market, code, last, volume, amount);
		}

		public void Dispose()
		{
			List<TcpClient> clients;
			lock (_lock)
			{
				_disposed = true;
				_listeners.ForEach(l => l.Stop());
				clients = _clients.ToList();
			}
			clients.ForEach(c => c.Dispose());
		}

		private int Listen(int port, Action<TcpClient> serve)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			lock (_lock)
			{
				_listeners.Add(listener);
			}
			new Thread(() => Accept(listener, serve)) { IsBackground = true, Name = "StubServer:" + port }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		private void Accept(TcpListener listener, Action<TcpClient> serve)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
				{
					return;
				}
				client.NoDelay = true;
				lock (_lock)
				{
					if (_disposed)
					{
						client.Dispose();
						return;
					}
					_clients.Add(client);
				}
				new Thread(() => Run(client, serve)) { IsBackground = true }.Start();
			}
		}

		private void Run(TcpClient client, Action<TcpClient> serve)
		{
			try
			{
				serve(client);
			}
			catch (Exception ex)
			{
				if (!_disposed)
				{
					Console.Error.WriteLine("StubServer: " + ex);
				}
			}
			finally
			{
				lock (_lock)
				{
					_clients.Remove(client);
				}
				client.Dispose();
			}
		}
	}
}
