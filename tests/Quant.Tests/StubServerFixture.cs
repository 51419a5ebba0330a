using System;
using System.Collections.Generic;
using System.IO;
using Quant.Common;
using Quant.Common.Models;
using Quant.Services;
using Quant.Stubs;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// The stand-in server on free loopback ports, serving the sample data in stubs/data.
	/// </summary>
	public class StubServerFixture : IDisposable
	{
		public StubServer Server { get; }

		public StubServerFixture()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "Quant.sln")))
			{
				dir = dir.Parent;
			}
			Server = new StubServer(Path.Combine(dir.FullName, "stubs", "data"));
			Server.Start();
		}

		/// <summary>
		/// Points the program's market and trade server settings at this server and connects the market server,
		/// unless it is connected already.
		/// </summary>
		public void ConnectMarketServer()
		{
			ProfileSetting.MarketServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = Server.FeedPort } };
			ProfileSetting.TradeServers = new List<ServerInfo> { new ServerInfo { Host = "127.0.0.1", Port = Server.GatewayPort } };
			if (!ServerManager.IsMarketServerConnected)
			{
				Assert.True(ServerManager.ConnectMarketServer());
			}
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}
}
