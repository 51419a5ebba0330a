using System;
using System.IO;
using Quant.Stubs;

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

		public void Dispose()
		{
			Server.Dispose();
		}
	}
}
