// Stand-in for the broker's trade gateway that TradeApi.dll talks to: logins and a registry of function ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Quant.Stubs
{
	public class TradeError : Exception
	{
		public readonly int Code;

		public TradeError(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	public class GatewayService
	{
		private readonly MarketData _data;
		private readonly List<StrongBox<Account>> _sessions = new List<StrongBox<Account>>();

		// Function id -> handler taking the parameters and returning the result rows; a handler fails by throwing TradeError.
		public readonly Dictionary<string, Func<Dictionary<string, string>, List<Dictionary<string, object>>>> Functions =
			new Dictionary<string, Func<Dictionary<string, string>, List<Dictionary<string, object>>>>();

		public GatewayService(MarketData data)
		{
			_data = data;
			Functions["100001"] = Login;
		}

		public void Serve(TcpClient client)
		{
			// The account logged in (100001) on this connection, passed on with its later calls.
			StrongBox<Account> session = new StrongBox<Account>();
			lock (_sessions)
			{
				_sessions.Add(session);
			}
			Wire.Serve(client.GetStream(), (op, r) => Handle(op, r, session));
		}

		/// <summary>
		/// Ends the logins of the open connections, as a gateway does when their sessions time out: their later
		/// calls carry no account unless the caller passes one (or logs in again).
		/// </summary>
		public void ForgetLogins()
		{
			lock (_sessions)
			{
				_sessions.ForEach(p => p.Value = null);
			}
		}

		private WireWriter Handle(string op, WireReader r, StrongBox<Account> session)
		{
			switch (op)
			{
				case "gateway":
				case "login":
					bool ok = _data.CheckUser("gateway", r.Str(), r.Str(), true);
					return ok ? Wire.Rc(0).Str("") : Wire.Rc(-1).Str("用户名或密码错误");
				case "trade":
				{
					string funcId = r.Str();
					Dictionary<string, string> p = Parameters(r.Str());
					string orgId = r.Str(), account = r.Str();
					if (account.Length == 0 && session.Value != null)
					{
						orgId = session.Value.OrgId;
						account = session.Value.FundId;
					}
					// The caller's login org and account (else the connection's) are passed on under their own keys.
					if (orgId.Length > 0)
					{
						p.TryAdd("loginorgid", orgId);
					}
					if (account.Length > 0)
					{
						p.TryAdd("loginaccount", account);
					}
					if (funcId == "100001")
					{
						session.Value = FindLogin(p) ?? session.Value;
					}
					return Execute(funcId, p);
				}
				case "trade_fixed":
				{
					string funcId = r.Str();
					Dictionary<string, string> p = Parameters(r.Str());
					foreach (var pair in Parameters(r.Str()))
					{
						p[pair.Key] = pair.Value;
					}
					return Execute(funcId, p);
				}
				default:
					return Wire.Rc(-1).Str("");
			}
		}

		public static Dictionary<string, string> Parameters(string text)
		{
			Dictionary<string, string> p = new Dictionary<string, string>();
			foreach (string pair in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = pair.IndexOf(':');
				p[(colon < 0 ? pair : pair.Substring(0, colon)).Trim()] = colon < 0 ? "" : pair.Substring(colon + 1).Trim();
			}
			return p;
		}

		public WireWriter Execute(string funcId, Dictionary<string, string> p)
		{
			Func<Dictionary<string, string>, List<Dictionary<string, object>>> function;
			if (!Functions.TryGetValue(funcId, out function))
			{
				return Wire.Rc(1).Str("ErrCode=1001,ErrMsg=功能号" + funcId + "不存在");
			}
			try
			{
				return Wire.Rc(0).Str(JsonConvert.SerializeObject(function(p)));
			}
			catch (TradeError e)
			{
				return Wire.Rc(1).Str("ErrCode=" + e.Code + ",ErrMsg=" + e.Message);
			}
		}

		public static string Get(Dictionary<string, string> p, string key)
		{
			string value;
			return p.TryGetValue(key, out value) ? value : "";
		}

		public static Dictionary<string, object> Row(params object[] pairs)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
			{
				row[(string)pairs[i]] = pairs[i + 1];
			}
			return row;
		}

		public static List<Dictionary<string, object>> Rows(Dictionary<string, object> row)
		{
			return new List<Dictionary<string, object>> { row };
		}

		public static string Fund(Dictionary<string, string> p)
		{
			string fund = Get(p, "fundid").Length > 0 ? Get(p, "fundid") : Get(p, "loginaccount");
			if (fund.Length == 0)
			{
				throw new TradeError(2054, "资金账号未登录");
			}
			return fund;
		}

		public static int Int(Dictionary<string, string> p, string key)
		{
			return (int)Dec(p, key);
		}

		public static decimal Dec(Dictionary<string, string> p, string key)
		{
			decimal value = 0;
			string text = Get(p, key);
			if (text.Length > 0 && !decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				throw new TradeError(3009, "参数" + key + "错误");
			}
			return value;
		}

		// 100001 客户登录: fundid and password (plain or as EncodePassword's hex).
		private List<Dictionary<string, object>> Login(Dictionary<string, string> p)
		{
			Account a = FindLogin(p);
			if (a == null)
			{
				throw new TradeError(1002, "资金账号或密码错误");
			}
			return new List<Dictionary<string, object>>
			{
				new Dictionary<string, object> { { "fundid", a.FundId }, { "orgid", a.OrgId }, { "custid", a.CustId }, { "name", a.Name }, { "type", a.Type } }
			};
		}

		private Account FindLogin(Dictionary<string, string> p)
		{
			string password = Get(p, "password");
			return _data.Accounts.FirstOrDefault(x => x.FundId == Get(p, "fundid") && (x.Password == password || MarketData.Hex(x.Password) == password));
		}
	}
}
