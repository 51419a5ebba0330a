// Stand-in for the real-time market feed that sipuicom.dll talks to: sessions, subscriptions and pushes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Quant.UnifiedApi;

namespace Quant.Stubs
{
	public class FeedSession
	{
		public readonly int Id;
		public readonly TcpClient Client;
		public readonly HashSet<(string Market, string Code, int Service)> Subs = new HashSet<(string, string, int)>();
		public readonly object WriteLock = new object();
		public TcpClient PushClient;
		public Stream Push;

		public FeedSession(int id, TcpClient client)
		{
			Id = id;
			Client = client;
		}

		public void Send(WireWriter push)
		{
			lock (WriteLock)
			{
				try
				{
					if (Push != null)
					{
						Wire.WriteFrame(Push, push);
					}
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
				{
					Push = null;
					PushClient.Dispose();
				}
			}
		}

		public void Close()
		{
			Client.Dispose();
			PushClient?.Dispose();
		}
	}

	public class FeedService
	{
		private readonly MarketData _data;
		private readonly object _lock = new object();
		private readonly Dictionary<int, FeedSession> _sessions = new Dictionary<int, FeedSession>();
		private readonly Dictionary<int, (Security Security, int Service)> _abstracts = new Dictionary<int, (Security, int)>();
		private readonly Dictionary<int, List<uint>> _tdaUsers = new Dictionary<int, List<uint>>();
		private int _lastSession, _lastAbstract;

		public FeedService(MarketData data)
		{
			_data = data;
		}

		public void Serve(TcpClient client)
		{
			Stream s = client.GetStream();
			FeedSession session = null;
			try
			{
				Wire.Serve(s, (op, r) =>
				{
					if (op == "connect")
					{
						string user = r.Str(), pass = r.Str();
						if (!_data.CheckUser("feed", user, pass))
						{
							return Wire.Rc(-1).I32(0);
						}
						lock (_lock)
						{
							if (session != null)
							{
								_sessions.Remove(session.Id);
								session.PushClient?.Dispose();
							}
							session = new FeedSession(++_lastSession, client);
							_sessions[session.Id] = session;
						}
						return Wire.Rc(0).I32(session.Id);
					}
					if (op == "attach")
					{
						FeedSession target;
						lock (_lock)
						{
							_sessions.TryGetValue(r.I32(), out target);
						}
						if (target == null || target.Push != null)
						{
							return Wire.Rc(-1);
						}
						lock (target.WriteLock)
						{
							Wire.WriteFrame(s, Wire.Rc(0));
							target.PushClient = client;
							target.Push = s;
						}
						session = target;
						return null;
					}
					return session == null ? Wire.Rc(-1) : Handle(session, op, r);
				});
				// An attached socket carries only pushes; wait for it to close.
				while (Wire.ReadFrame(s) != null)
				{
				}
			}
			finally
			{
				End(session);
			}
		}

		public void PushToAll(int marketId, string code, string name, int serviceId, byte[] data)
		{
			WireWriter push = new WireWriter().I32(MarketData.Today).I32(marketId).Str(code).Str(name).I32(serviceId).Blob(data);
			foreach (FeedSession session in Sessions())
			{
				session.Send(push);
			}
		}

		public void UpdateQuote(string market, string code, decimal last, long volume, decimal amount)
		{
			Security sec = _data.Find(market, code);
			if (sec == null)
			{
				throw new ArgumentException("unknown code " + market + "." + code);
			}
			_data.Update(sec, last, volume, amount);
			foreach (FeedSession session in Sessions())
			{
				List<int> services;
				lock (_lock)
				{
					services = session.Subs.Where(k => k.Market == sec.Market && k.Code == sec.Code).Select(k => k.Service).ToList();
				}
				services.ForEach(service => Push(session, sec, service));
			}
		}

		private List<FeedSession> Sessions()
		{
			lock (_lock)
			{
				return _sessions.Values.ToList();
			}
		}

		private void End(FeedSession session)
		{
			if (session == null)
			{
				return;
			}
			lock (_lock)
			{
				_sessions.Remove(session.Id);
			}
			session.Close();
		}

		private void Push(FeedSession session, Security sec, int service)
		{
			byte[] record = _data.Record(sec, service);
			if (record != null)
			{
				session.Send(new WireWriter().I32(MarketData.Today).I32(MarketData.MarketId(sec.Market)).Str(sec.Code).Str(sec.Name).I32(service).Blob(record));
			}
		}

		// The subscribe mode is read and ignored: every subscription adds to the session's set.
		private WireWriter Handle(FeedSession session, string op, WireReader r)
		{
			switch (op)
			{
				case "sub_code":
				case "sub_group":
				case "sub_market":
				{
					string market = r.Str();
					string[] codes = op == "sub_market" ? CodesOf(market) : r.Str().Split(',');
					r.I32();
					return Subscribe(session, market, codes, r.I32());
				}
				case "unsub_code":
				case "unsub_group":
				case "unsub_market":
				{
					string market = r.Str();
					string[] codes = op == "unsub_market" ? CodesOf(market) : r.Str().Split(',');
					return Unsubscribe(session, market, codes, r.I32());
				}
				case "unsub_all":
					lock (_lock)
					{
						session.Subs.Clear();
					}
					return Wire.Rc(0);
				case "snapshot":
					return Snapshot(r.I32(), r.Str(), r.Str());
				case "code_table":
					return CodeTable(r.Str(), r.I32());
				case "gen_abstract":
					return GenerateAbstract(r.Str(), r.Str(), r.I32());
				case "sub_abstract":
					return SubscribeAbstract(session, r.I32());
				case "unsub_abstract":
					return UnsubscribeAbstract(session, r.I32());
				case "req_abstract":
					return RequestAbstract(r.Blob());
				case "history":
					return History(r.Str(), r.Str(), r.I32(), r.I32(), r.I32());
				case "tda_add":
					return AddTdaUser(r.I32(), r.Str());
				case "tda_del":
					return DeleteTdaUser(r.I32(), (uint)r.I32());
				case "tda_get":
					return GetTdaUsers(r.I32());
				default:
					return Wire.Rc(-1);
			}
		}

		private string[] CodesOf(string market)
		{
			return _data.Securities.Where(s => s.Market == market).Select(s => s.Code).ToArray();
		}

		private WireWriter Subscribe(FeedSession session, string market, string[] codes, int service)
		{
			List<Security> found = codes.Select(c => _data.Find(market, c.Trim())).ToList();
			lock (_lock)
			{
				found.Where(s => s != null).ToList().ForEach(s => session.Subs.Add((s.Market, s.Code, service)));
			}
			found.Where(s => s != null).ToList().ForEach(s => Push(session, s, service));
			return Wire.Rc(found.Count > 0 && found.All(s => s != null) ? 0 : -1);
		}

		private WireWriter Unsubscribe(FeedSession session, string market, string[] codes, int service)
		{
			lock (_lock)
			{
				foreach (string code in codes)
				{
					session.Subs.Remove((market, code.Trim(), service));
				}
			}
			return Wire.Rc(0);
		}

		private WireWriter Snapshot(int kind, string market, string code)
		{
			Security sec = _data.Find(market, code);
			int service = kind == 1 ? 9 : kind == 2 ? 4 : kind == 3 ? 0 : kind == 4 ? 1 : -1;
			// Services 9, 4, 0 and 1 give L1, L2, index and futures records, each only for its kind of security (1 is a stock's step trades).
			byte[] record = sec == null || kind == 4 && !sec.IsFutures ? null : _data.Record(sec, service);
			return record == null ? Wire.Rc(-1).Blob(null) : Wire.Rc(0).Blob(record);
		}

		private WireWriter CodeTable(string market, int pos)
		{
			List<Security> list = _data.Securities.Where(s => s.Market == market).ToList();
			if (pos < 0 || pos >= list.Count)
			{
				return Wire.Rc(-1).I32(pos).Blob(null);
			}
			SipMarketApi.Security_Code code = new SipMarketApi.Security_Code { uKey = pos, ucRes1 = 0, sCode = list[pos].Code, sName = list[pos].Name };
			return Wire.Rc(0).I32(pos + 1).Blob(Wire.Bytes(code));
		}

		private WireWriter GenerateAbstract(string market, string code, int service)
		{
			Security sec = _data.Find(market, code);
			if (sec == null)
			{
				return Wire.Rc(-1).I32(0);
			}
			lock (_lock)
			{
				_abstracts[++_lastAbstract] = (sec, service);
				return Wire.Rc(0).I32(_lastAbstract);
			}
		}

		private bool FindAbstract(int id, out (Security Security, int Service) entry)
		{
			lock (_lock)
			{
				return _abstracts.TryGetValue(id, out entry);
			}
		}

		private WireWriter SubscribeAbstract(FeedSession session, int id)
		{
			(Security Security, int Service) a;
			if (!FindAbstract(id, out a))
			{
				return Wire.Rc(-1);
			}
			lock (_lock)
			{
				session.Subs.Add((a.Security.Market, a.Security.Code, a.Service));
			}
			Push(session, a.Security, a.Service);
			return Wire.Rc(0);
		}

		private WireWriter UnsubscribeAbstract(FeedSession session, int id)
		{
			(Security Security, int Service) a;
			if (!FindAbstract(id, out a))
			{
				return Wire.Rc(-1);
			}
			lock (_lock)
			{
				session.Subs.Remove((a.Security.Market, a.Security.Code, a.Service));
			}
			return Wire.Rc(0);
		}

		private WireWriter RequestAbstract(byte[] ids)
		{
			MemoryStream result = new MemoryStream();
			int offset = (int)Marshal.OffsetOf<SipMarketApi.AbstractData>("sData");
			for (int i = 0; i + 4 <= ids.Length; i += 4)
			{
				uint id = BitConverter.ToUInt32(ids, i);
				(Security Security, int Service) a;
				bool known = FindAbstract((int)id, out a);
				byte[] record = known ? _data.Record(a.Security, a.Service) : null;
				SipMarketApi.AbstractData data = new SipMarketApi.AbstractData
				{
					uId = id, nErr = record != null ? 0 : -1, sData = new char[8176], uRes1 = new byte[4],
					sMarket = known ? a.Security.Market : "", sCode = known ? a.Security.Code : ""
				};
				byte[] bytes = Wire.Bytes(data);
				// Raw record bytes are copied in after marshalling, which would recode chars above 127.
				record?.CopyTo(bytes, offset);
				result.Write(bytes, 0, bytes.Length);
			}
			return Wire.Rc(0).Blob(result.ToArray());
		}

		private WireWriter History(string market, string code, int service, int pos, int size)
		{
			Security sec = _data.Find(market, code);
			List<byte[]> records = null;
			if (sec != null && service == 7)
			{
				records = _data.MinuteKData(sec).Select(k => Wire.Bytes(k)).ToList();
			}
			else if (sec != null && (service == 9 || service == 6 || service == 5))
			{
				records = MarketData.LatestDay(_data.TickQuotes(sec), q => q.Date).Select(q => Wire.Bytes(MarketData.L1(q))).ToList();
			}
			if (records == null || size < 8)
			{
				return Wire.Rc(-1).I32(0).Blob(null);
			}
			int start = pos < 0 || pos > records.Count ? records.Count : pos;
			int recordSize = service == 7 ? Marshal.SizeOf<SipMarketApi.Stock_KData>() : Marshal.SizeOf<SipMarketApi.Stock_MarketDataL1>();
			int n = Math.Min(records.Count - start, (size - 8) / recordSize);
			MemoryStream block = new MemoryStream();
			block.Write(BitConverter.GetBytes((uint)(n * recordSize)), 0, 4);
			block.Write(BitConverter.GetBytes((uint)(start + n)), 0, 4);
			records.Skip(start).Take(n).ToList().ForEach(b => block.Write(b, 0, b.Length));
			return Wire.Rc(0).I32(n).Blob(block.ToArray());
		}

		private WireWriter AddTdaUser(int dataId, string user)
		{
			uint id;
			if (!uint.TryParse(user, out id))
			{
				return Wire.Rc(-1);
			}
			lock (_lock)
			{
				List<uint> users;
				if (!_tdaUsers.TryGetValue(dataId, out users))
				{
					_tdaUsers[dataId] = users = new List<uint>();
				}
				if (!users.Contains(id))
				{
					users.Add(id);
				}
			}
			return Wire.Rc(0);
		}

		private WireWriter DeleteTdaUser(int dataId, uint userId)
		{
			lock (_lock)
			{
				List<uint> users;
				return Wire.Rc(_tdaUsers.TryGetValue(dataId, out users) && users.Remove(userId) ? 0 : -1);
			}
		}

		private WireWriter GetTdaUsers(int dataId)
		{
			lock (_lock)
			{
				List<uint> users;
				byte[] ids = _tdaUsers.TryGetValue(dataId, out users) ? users.SelectMany(u => BitConverter.GetBytes(u)).ToArray() : new byte[0];
				return Wire.Rc(0).Blob(ids);
			}
		}
	}
}
