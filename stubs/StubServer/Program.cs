// Stand-in server process: StubServer --data DIR --feed PORT --history PORT --gateway PORT --futures PORT (0 = a free port).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Quant.Stubs
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string data = "data";
			int feed = 0, history = 0, gateway = 0, futures = 0;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--data": data = args[i + 1]; break;
					case "--feed": feed = int.Parse(args[i + 1]); break;
					case "--history": history = int.Parse(args[i + 1]); break;
					case "--gateway": gateway = int.Parse(args[i + 1]); break;
					case "--futures": futures = int.Parse(args[i + 1]); break;
					default:
						Console.Error.WriteLine("usage: StubServer --data DIR --feed PORT --history PORT --gateway PORT --futures PORT");
						return 2;
				}
			}
			ManualResetEventSlim done = new ManualResetEventSlim();
			using (StubServer server = new StubServer(data))
			using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); }))
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
			{
				server.Start(feed, history, gateway, futures);
				Console.WriteLine("feed " + server.FeedPort);
				Console.WriteLine("history " + server.HistoryPort);
				Console.WriteLine("gateway " + server.GatewayPort);
				Console.WriteLine("futures " + server.FuturesPort);
				Console.Out.Flush();
				done.Wait();
			}
			return 0;
		}
	}
}
