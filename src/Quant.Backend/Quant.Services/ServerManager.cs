/*
 * Picks servers and manages the market-data session held in GlobalCache.MdApi. SelectBestServer
 * probes candidates with IsServerAlive. ConnectMarketServer uses it to create or recreate the
 * session, reload the security dictionary, and announce the result through
 * MarketServerConnectedEvent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core;
using Quant.Framework;
using Quant.UnifiedApi;

namespace Quant.Services
{
	/// <summary>
	/// 服务器选择与行情服务器连接
	/// </summary>
	public static class ServerManager
	{
		/// <summary>
		/// Ensures the message cache timer is started only once across repeated connects.
		/// </summary>
		private static bool _timerStarted;

		/// <summary>
		/// 行情服务器是否已连接
		/// </summary>
		public static bool IsMarketServerConnected
		{
			get { return GlobalCache.MdApi != null && GlobalCache.MdApi.IsConnected; }
		}

		/// <summary>
		/// 设置中的期货交易前置
		/// </summary>
		public static List<ServerInfo> FuturesServers
		{
			get { return ProfileSetting.FuturesServers; }
		}

		/// <summary>
		/// 选中的期货交易前置，没有可用的时为 null
		/// </summary>
		public static ServerInfo CurrentFuturesServer { get; set; }

		/// <summary>
		/// 期货交易前置是否已连接（且认证通过）
		/// </summary>
		public static bool IsFuturesServerConnected { get; set; }

		/// <summary>
		/// 在timeout毫秒内能否建立TCP连接
		/// </summary>
		public static bool IsServerAlive(string host, int port, int timeout)
		{
			try
			{
				using (var client = new TcpClient())
				{
					// Wait returns false when the timeout elapses first; a refused or unresolvable
					// host surfaces as an exception, which is logged and also gives false.
					return client.ConnectAsync(host, port).Wait(timeout) && client.Connected;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Debug(string.Format("连接{0}:{1}失败：{2}", host, port, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// 选择服务器：testConnection为true时取能连上且连接最快的，否则取第一个
		/// </summary>
		public static ServerInfo SelectBestServer(List<ServerInfo> servers, bool testConnection, int timeout)
		{
			if (servers == null || servers.Count == 0)
			{
				return null;
			}
			if (!testConnection)
			{
				return servers[0];
			}
			// Servers are probed one after another, so the worst case is about count × timeout.
			// Unreachable servers are dropped, and ties keep list order because OrderBy is stable.
			return servers.Select(server =>
			{
				var watch = Stopwatch.StartNew();
				var alive = IsServerAlive(server.Host, server.Port, timeout);
				return new { server, alive, watch.ElapsedMilliseconds };
			}).Where(p => p.alive).OrderBy(p => p.ElapsedMilliseconds).Select(p => p.server).FirstOrDefault();
		}

		/// <summary>
		/// 连接设置中的行情服务器；重连时重新订阅已计数的行情
		/// </summary>
		public static bool ConnectMarketServer(int timeout = 10)
		{
			SipMessager.Init();
			if (!_timerStarted)
			{
				_timerStarted = true;
				SipMessager.StartCacheTimer();
			}
			var reconnect = GlobalCache.MdApi != null;
			if (!reconnect)
			{
				GlobalCache.MdApi = new ApiService();
			}
			else
			{
				// 重连：释放旧的会话（连接一并断开）再建新的；只断开时会话不释放
				GlobalCache.MdApi.Destroy();
			}
			// Probing uses a fixed 1000 ms timeout, separate from the timeout parameter passed to
			// the connect call.
			var server = SelectBestServer(ProfileSetting.MarketServers, true, 1000);
			if (server != null && GlobalCache.MdApi.Create("", GlobalCache.ReceiveData, IntPtr.Zero, GlobalCache.ErrorMsg, IntPtr.Zero, false, true))
			{
				var result = GlobalCache.MdApi.ConnectByStatic(server.Host, server.Port, ProfileSetting.MarketUser, ProfileSetting.MarketPassword, "", 0, SipMarketApi.UI_LOGIN_NORMAL, timeout);
				if (result != 0)
				{
					LogHelper.Error(string.Format("连接行情服务器{0}:{1}失败，返回值：{2}", server.Host, server.Port, result));
				}
			}
			else
			{
				LogHelper.Error("没有可用的行情服务器");
			}
			// The dictionary is reloaded on every successful connect; only a reconnect
			// resubscribes the previously subscribed list.
			if (IsMarketServerConnected)
			{
				StockDictionary.Load();
				if (reconnect)
				{
					GlobalCache.MdApi.SubscribeStockList();
				}
			}
			// The event is published with the final state whether or not the connect succeeded.
			ServiceProvider.GetEvent<MarketServerConnectedEvent>().Publish(IsMarketServerConnected);
			return IsMarketServerConnected;
		}
	}
}
