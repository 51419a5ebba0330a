// Stand-in for the CTP trader API: RegisterFront, Init, Req* requests that return at once (0 sent, -1 not), and the
// answers (OnRsp*, each record with the request id and a last-record flag) and pushes (OnRtnOrder, OnRtnTrade) raised
// on a reader thread. Talks TCP to the stand-in server's futures front, not the vendor's protocol:
//   request  frame: blob op, i32 requestId, blob JSON field
//   answer   frame: blob op, i32 requestId, i32 isLast, i32 errorId, blob errorMsg, blob JSON field (or empty)
//   push     frame: the same with op "rtn_order" or "rtn_trade" and requestId 0.
// Like the real API it keeps reconnecting once a second until released, raising OnFrontConnected on each connection.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CTP.Transport;
using Newtonsoft.Json;

namespace CTP
{
	public delegate void RspHandler<T>(T field, RspInfo info, int requestId, bool isLast);

	public class TraderApi
	{
		private readonly object _lock = new object();
		private string _host;
		private int _port;
		private TcpClient _client;
		private Stream _stream;
		private volatile bool _released;

		public event Action OnFrontConnected;
		public event Action<int> OnFrontDisconnected;
		public event RspHandler<RspAuthenticateField> OnRspAuthenticate;
		public event RspHandler<RspUserLoginField> OnRspUserLogin;
		public event RspHandler<UserLogoutField> OnRspUserLogout;
		public event RspHandler<SettlementInfoField> OnRspQrySettlementInfo;
		public event RspHandler<SettlementInfoConfirmField> OnRspSettlementInfoConfirm;
		public event RspHandler<SettlementInfoConfirmField> OnRspQrySettlementInfoConfirm;
		public event RspHandler<InputOrderField> OnRspOrderInsert;
		public event RspHandler<InputOrderActionField> OnRspOrderAction;
		public event RspHandler<TradingAccountField> OnRspQryTradingAccount;
		public event RspHandler<OrderField> OnRspQryOrder;
		public event RspHandler<TradeField> OnRspQryTrade;
		public event RspHandler<InvestorPositionField> OnRspQryInvestorPosition;
		public event RspHandler<InvestorPositionDetailField> OnRspQryInvestorPositionDetail;
		public event RspHandler<InstrumentField> OnRspQryInstrument;
		public event RspHandler<object> OnRspError;
		public event Action<OrderField> OnRtnOrder;
		public event Action<TradeField> OnRtnTrade;

		/// <summary>
		/// flowPath: the folder of the API's local files, created when missing.
		/// </summary>
		public TraderApi(string flowPath)
		{
			if (!string.IsNullOrEmpty(flowPath))
			{
				Directory.CreateDirectory(flowPath);
			}
		}

		/// <summary>
		/// address: "tcp://host:port".
		/// </summary>
		public void RegisterFront(string address)
		{
			Uri uri = new Uri(address);
			_host = uri.Host;
			_port = uri.Port;
		}

		public void Init()
		{
			new Thread(Run) { IsBackground = true, Name = "CTP TraderApi" }.Start();
		}

		public void Release()
		{
			_released = true;
			lock (_lock)
			{
				_client?.Dispose();
			}
		}

		public int ReqAuthenticate(ReqAuthenticateField field, int requestId) => Send("authenticate", field, requestId);
		public int ReqUserLogin(ReqUserLoginField field, int requestId) => Send("login", field, requestId);
		public int ReqUserLogout(UserLogoutField field, int requestId) => Send("logout", field, requestId);
		public int ReqQrySettlementInfo(QryField field, int requestId) => Send("settlement_query", field, requestId);
		public int ReqSettlementInfoConfirm(SettlementInfoConfirmField field, int requestId) => Send("settlement_confirm", field, requestId);
		public int ReqQrySettlementInfoConfirm(QryField field, int requestId) => Send("settlement_confirm_query", field, requestId);
		public int ReqOrderInsert(InputOrderField field, int requestId) => Send("order_insert", field, requestId);
		public int ReqOrderAction(InputOrderActionField field, int requestId) => Send("order_action", field, requestId);
		public int ReqQryTradingAccount(QryField field, int requestId) => Send("query_account", field, requestId);
		public int ReqQryOrder(QryField field, int requestId) => Send("query_order", field, requestId);
		public int ReqQryTrade(QryField field, int requestId) => Send("query_trade", field, requestId);
		public int ReqQryInvestorPosition(QryField field, int requestId) => Send("query_position", field, requestId);
		public int ReqQryInvestorPositionDetail(QryField field, int requestId) => Send("query_position_detail", field, requestId);
		public int ReqQryInstrument(QryField field, int requestId) => Send("query_instrument", field, requestId);

		private int Send(string op, object field, int requestId)
		{
			lock (_lock)
			{
				if (_stream == null)
				{
					return -1;
				}
				try
				{
					Wire.WriteFrame(_stream, new WireWriter().Str(op).I32(requestId).Str(JsonConvert.SerializeObject(field)));
					return 0;
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
				{
					return -1;
				}
			}
		}

		private void Run()
		{
			while (!_released)
			{
				TcpClient client = new TcpClient { NoDelay = true };
				try
				{
					if (!client.ConnectAsync(_host, _port).Wait(3000))
					{
						throw new SocketException();
					}
				}
				catch (Exception)
				{
					client.Dispose();
					Thread.Sleep(1000);
					continue;
				}
				Stream stream;
				lock (_lock)
				{
					if (_released)
					{
						client.Dispose();
						return;
					}
					_client = client;
					_stream = stream = client.GetStream();
				}
				OnFrontConnected?.Invoke();
				byte[] body;
				// Read from the stream taken under the lock: once Release disposes the client, the read ends with null.
				while ((body = Wire.ReadFrame(stream)) != null && !_released)
				{
					try
					{
						Dispatch(new WireReader(body));
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("CTP TraderApi: " + ex);
					}
				}
				lock (_lock)
				{
					_client = null;
					_stream = null;
				}
				client.Dispose();
				if (_released)
				{
					return;
				}
				OnFrontDisconnected?.Invoke(0x1001);
				Thread.Sleep(1000);
			}
		}

		private void Dispatch(WireReader r)
		{
			string op = r.Str();
			int requestId = r.I32();
			bool isLast = r.I32() != 0;
			RspInfo info = new RspInfo { ErrorID = r.I32(), ErrorMsg = r.Str() };
			string json = r.Str();
			switch (op)
			{
				case "rtn_order": OnRtnOrder?.Invoke(Parse<OrderField>(json)); break;
				case "rtn_trade": OnRtnTrade?.Invoke(Parse<TradeField>(json)); break;
				case "authenticate": OnRspAuthenticate?.Invoke(Parse<RspAuthenticateField>(json), info, requestId, isLast); break;
				case "login": OnRspUserLogin?.Invoke(Parse<RspUserLoginField>(json), info, requestId, isLast); break;
				case "logout": OnRspUserLogout?.Invoke(Parse<UserLogoutField>(json), info, requestId, isLast); break;
				case "settlement_query": OnRspQrySettlementInfo?.Invoke(Parse<SettlementInfoField>(json), info, requestId, isLast); break;
				case "settlement_confirm": OnRspSettlementInfoConfirm?.Invoke(Parse<SettlementInfoConfirmField>(json), info, requestId, isLast); break;
				case "settlement_confirm_query": OnRspQrySettlementInfoConfirm?.Invoke(Parse<SettlementInfoConfirmField>(json), info, requestId, isLast); break;
				case "order_insert": OnRspOrderInsert?.Invoke(Parse<InputOrderField>(json), info, requestId, isLast); break;
				case "order_action": OnRspOrderAction?.Invoke(Parse<InputOrderActionField>(json), info, requestId, isLast); break;
				case "query_account": OnRspQryTradingAccount?.Invoke(Parse<TradingAccountField>(json), info, requestId, isLast); break;
				case "query_order": OnRspQryOrder?.Invoke(Parse<OrderField>(json), info, requestId, isLast); break;
				case "query_trade": OnRspQryTrade?.Invoke(Parse<TradeField>(json), info, requestId, isLast); break;
				case "query_position": OnRspQryInvestorPosition?.Invoke(Parse<InvestorPositionField>(json), info, requestId, isLast); break;
				case "query_position_detail": OnRspQryInvestorPositionDetail?.Invoke(Parse<InvestorPositionDetailField>(json), info, requestId, isLast); break;
				case "query_instrument": OnRspQryInstrument?.Invoke(Parse<InstrumentField>(json), info, requestId, isLast); break;
				default: OnRspError?.Invoke(null, info, requestId, isLast); break;
			}
		}

		// An answer without a record (an error, or a query that found nothing) carries an empty field.
		private static T Parse<T>(string json) where T : class
		{
			return json.Length == 0 ? null : JsonConvert.DeserializeObject<T>(json);
		}
	}
}
