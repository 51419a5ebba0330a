/*
 * Drives one CTP trader API at a time and turns its numbered responses into one reply per call.
 * Every public request goes through Request, which files a handler under a fresh request id.
 * Answer feeds that handler the records the API returns for the id, and on the last record or an
 * error the handler passes the whole list to the caller's converter. Inserts and cancels also wait
 * in _inserts and _cancels for order returns, which OrderReturned settles. Connect has to come
 * first, and queries send the _userID stored by a successful UserLogin. Release drops the API and
 * fails every pending request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using CTP;
using Quant.Common.Models;
using Quant.Core;
using Quant.CTPTradeAdapter.Events;
using Quant.CTPTradeAdapter.Model;
using Quant.Framework;

namespace Quant.CTPTradeAdapter.Adapter
{
	/// <summary>
	/// 期货交易接口：包装CTP交易接口，每个请求的应答交给调用方的回调，报单和成交回报以 OrderReturnEvent、TradeReturnEvent 发布。
	/// 回调和事件都在CTP接口的接收线程上执行；未连接时回调立即以失败调用。
	/// </summary>
	public class TradeAdapter
	{
		/// <summary>
		/// Given to a request sent with no API or while unconnected, to one whose send call returns
		/// non-zero, and to the requests that Release fails.
		/// </summary>
		private const string Disconnected = "未连接期货交易服务器";

		private readonly string _flowPath;
		/// <summary>
		/// Held by Connect and Release while they replace _api and _connectCallback.
		/// </summary>
		private readonly object _lock = new object();
		// By request id: takes each answered record (null when none), the error (null on success) and whether it is the last.
		private readonly ConcurrentDictionary<int, Action<object, string, bool>> _requests = new ConcurrentDictionary<int, Action<object, string, bool>>();
		// Inserts wait for their first order return (by order ref), cancels for the cancelled order (by order sys id).
		private readonly ConcurrentDictionary<string, DataCallback<OrderInfo>> _inserts = new ConcurrentDictionary<string, DataCallback<OrderInfo>>();
		private readonly ConcurrentDictionary<string, DataCallback<OrderInfo>> _cancels = new ConcurrentDictionary<string, DataCallback<OrderInfo>>();
		/// <summary>
		/// Each handler compares against this field, so events from an API that Release has dropped
		/// are ignored.
		/// </summary>
		private TraderApi _api;
		/// <summary>
		/// Taken by Interlocked.Exchange on the first front connection, so a later reconnect of the
		/// same API does not call it again.
		/// </summary>
		private DataCallback _connectCallback;
		private string _brokerID, _userID;
		/// <summary>
		/// _sessionID comes from the login reply. _requestID and _orderRef are only ever increased,
		/// through Interlocked.Increment.
		/// </summary>
		private int _sessionID, _requestID, _orderRef;
		private volatile bool _connected, _logined;

		public string MacAddress { get; set; }

		/// <summary>
		/// dataDir 下的 ctp 目录存放CTP接口的本地文件
		/// </summary>
		public TradeAdapter(string dataDir)
		{
			// A null dataDir gives the relative path "ctp".
			_flowPath = Path.Combine(dataDir == null ? string.Empty : dataDir, "ctp");
		}

		public bool IsConnected()
		{
			return _connected;
		}

		public bool IsLogined()
		{
			return _logined;
		}

		/// <summary>
		/// 连接期货交易前置（address 如 tcp://127.0.0.1:41205），连上时回调；连不上时CTP接口每秒重试，不回调
		/// </summary>
		public void Connect(DataCallback callback, string brokerID, string address)
		{
			// Fails the requests still waiting on the previous API and drops that API before the
			// new one is wired.
			Release();
			var api = new TraderApi(_flowPath);
			lock (_lock)
			{
				_api = api;
				_brokerID = brokerID;
				_connectCallback = callback;
			}
			// Each handler captures the local api and acts only while it is still _api.
			api.OnFrontConnected += () =>
			{
				if (api == _api)
				{
					_connected = true;
					Reply(Interlocked.Exchange(ref _connectCallback, null), null);
				}
			};
			api.OnFrontDisconnected += reason =>
			{
				if (api == _api)
				{
					_connected = _logined = false;
					LogHelper.Error(string.Format("与期货交易服务器的连接断开，原因：{0}", reason));
					// A dropped front will answer nothing, so pending requests fail now. With
					// _connected false, new requests also fail at once until the front connects
					// again.
					FailRequests("与期货交易服务器的连接已断开");
				}
			};
			// Every response kind goes to Answer by request id. The record's type is checked
			// later, in the handler that Request filed.
			api.OnRspAuthenticate += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspUserLogin += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspUserLogout += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQrySettlementInfo += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspSettlementInfoConfirm += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQrySettlementInfoConfirm += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspOrderInsert += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspOrderAction += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryTradingAccount += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryOrder += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryTrade += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryInvestorPosition += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryInvestorPositionDetail += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspQryInstrument += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRspError += (f, info, id, last) => Answer(id, f, info, last);
			api.OnRtnOrder += f =>
			{
				if (api == _api)
				{
					OrderReturned(f);
				}
			};
			api.OnRtnTrade += f =>
			{
				if (api == _api)
				{
					// Trade returns are published as events directly. Call logs any exception
					// thrown by a subscriber.
					Call(() => ServiceProvider.GetEvent<TradeReturnEvent>().Publish(ToTrade(f)));
				}
			};
			// Init starts the API, and the connect callback then fires from OnFrontConnected.
			api.RegisterFront(address);
			api.Init();
		}

		public void Authenticate(DataCallback callback, string user, string productInfo, string authCode)
		{
			// Success carries no result; the reply only tells whether the authentication was
			// accepted.
			Request<RspAuthenticateField>((api, id) => api.ReqAuthenticate(new ReqAuthenticateField { BrokerID = _brokerID, UserID = user, UserProductInfo = productInfo, AuthCode = authCode }, id),
				(list, error) => Reply(callback, error));
		}

		public void UserLogin(DataCallback callback, string user, string password)
		{
			Request<RspUserLoginField>((api, id) => api.ReqUserLogin(new ReqUserLoginField { BrokerID = _brokerID, UserID = user, Password = password, MacAddress = MacAddress }, id), (list, error) =>
			{
				if (error == null)
				{
					_userID = user;
					// OrderReturned compares order returns against this session id. It is 0 when
					// the reply had no record.
					_sessionID = list.Count > 0 ? list[0].SessionID : 0;
					_logined = true;
				}
				// The result is the trading day from the first record, or null when there is none.
				Reply(callback, error, list.Select(p => p.TradingDay).FirstOrDefault());
			});
		}

		public void UserLogout(DataCallback callback)
		{
			Request<UserLogoutField>((api, id) => api.ReqUserLogout(new UserLogoutField { BrokerID = _brokerID, UserID = _userID }, id), (list, error) =>
			{
				if (error == null)
				{
					_logined = false;
				}
				Reply(callback, error);
			});
		}

		public void Disconnect(DataCallback callback)
		{
			// Always reports success, after Release has failed the pending requests.
			Release();
			Reply(callback, null);
		}

		/// <summary>
		/// 查询结算单，Result 为结算单文本
		/// </summary>
		public void QuerySettlementInfo(DataCallback callback)
		{
			// The Content of every record is joined in arrival order. For example, records with
			// "ab" and "cd" give "abcd", and no records give "".
			Request<SettlementInfoField>((api, id) => api.ReqQrySettlementInfo(Query(null), id), (list, error) => Reply(callback, error, string.Concat(list.Select(p => p.Content))));
		}

		/// <summary>
		/// 确认结算单，Result 为确认日期
		/// </summary>
		public void SettlementInfoConfirm(DataCallback callback)
		{
			Request<SettlementInfoConfirmField>((api, id) => api.ReqSettlementInfoConfirm(new SettlementInfoConfirmField { BrokerID = _brokerID, InvestorID = _userID }, id),
				(list, error) => Reply(callback, error, list.Select(p => p.ConfirmDate).FirstOrDefault()));
		}

		/// <summary>
		/// 查询结算单确认，Result 为确认日期，未确认时为 null
		/// </summary>
		public void QuerySettlementInfoConfirm(DataCallback callback)
		{
			Request<SettlementInfoConfirmField>((api, id) => api.ReqQrySettlementInfoConfirm(Query(null), id), (list, error) => Reply(callback, error, list.Select(p => p.ConfirmDate).FirstOrDefault()));
		}

		/// <summary>
		/// 限价报单：交易所受理后以带报单编号的报单回调，被拒时回调失败（Result 为所报的合约、方向、价格和数量）
		/// </summary>
		public void InsertOrder(DataCallback<OrderInfo> callback, string instrumentID, OpenCloseFlag offsetFlag, DirectionType direction, double price, int volume, string orderRef = "")
		{
			// The reference is the next counter value followed by the suffix. For example, a
			// counter at 6 with suffix "_3" gives "7_3". A null suffix counts as empty.
			var reference = Interlocked.Increment(ref _orderRef) + (orderRef == null ? string.Empty : orderRef);
			// Holds the converted side and offset, which ToOrder reports if the insert fails.
			var order = new OrderField
			{
				InstrumentID = instrumentID, OrderRef = reference, Direction = direction == DirectionType.Buy ? Direction.Buy : Direction.Sell,
				Offset = offsetFlag == OpenCloseFlag.Open ? OffsetFlag.Open : OffsetFlag.Close, LimitPrice = price, Volume = volume
			};
			// Filed before sending, so an order return that comes back quickly still finds the
			// callback.
			_inserts[reference] = callback;
			Request<InputOrderField>((api, id) => api.ReqOrderInsert(new InputOrderField
			{
				BrokerID = _brokerID, InvestorID = _userID, InstrumentID = instrumentID, OrderRef = reference, Direction = order.Direction, Offset = order.Offset, LimitPrice = price, Volume = volume
			}, id), (list, error) =>
			{
				DataCallback<OrderInfo> pending;
				if (_inserts.TryRemove(reference, out pending))
				{
					// Any answer to the insert request counts as a failure while the callback is
					// still waiting: the CTP error text, or 报单未被受理 when there is none. If an order
					// return came first, the entry is already gone and nothing happens here.
					Reply(pending, error != null ? error : "报单未被受理", ToOrder(order));
				}
			});
		}

		/// <summary>
		/// 撤单：报单撤销后以撤销的报单回调，不能撤时回调失败
		/// </summary>
		public void CancelOrder(DataCallback<OrderInfo> callback, CancelOrderParameter param)
		{
			// Cancels are keyed by the trimmed order sys id, with null counted as empty.
			var key = (param.OrderSysID == null ? string.Empty : param.OrderSysID).Trim();
			_cancels[key] = callback;
			Request<InputOrderActionField>((api, id) => api.ReqOrderAction(new InputOrderActionField
			{
				BrokerID = _brokerID, InvestorID = _userID, InstrumentID = param.InstrumentID, ExchangeID = param.ExchangeID, OrderSysID = key, OrderRef = param.OrderRef
			}, id), (list, error) =>
			{
				// 只答本次撤单：同一报单再次撤单时，前一次的应答不取走后一次的回调
				if (_cancels.TryRemove(new KeyValuePair<string, DataCallback<OrderInfo>>(key, callback)))
				{
					Reply(callback, error != null ? error : "撤单未被受理", new OrderInfo { InstrumentID = param.InstrumentID, ExchangeID = param.ExchangeID, OrderSysID = param.OrderSysID, OrderRef = param.OrderRef });
				}
			});
		}

		public void QueryAccount(DataCallback<AccountInfo> callback)
		{
			// Only the first account record is used. With none, the result is null.
			Request<TradingAccountField>((api, id) => api.ReqQryTradingAccount(Query(null), id), (list, error) => Reply(callback, error, list.Select(p => new AccountInfo
			{
				FundID = p.AccountID, Balance = (decimal)p.Balance, Available = (decimal)p.Available, CurrMargin = (decimal)p.CurrMargin, CloseProfit = (decimal)p.CloseProfit
			}).FirstOrDefault()));
		}

		public void QueryOrder(DataListCallback<OrderInfo> callback)
		{
			Request<OrderField>((api, id) => api.ReqQryOrder(Query(null), id), (list, error) => ReplyList(callback, error, list.Select(ToOrder)));
		}

		public void QueryTrade(DataListCallback<TradeInfo> callback)
		{
			Request<TradeField>((api, id) => api.ReqQryTrade(Query(null), id), (list, error) => ReplyList(callback, error, list.Select(ToTrade)));
		}

		public void QueryPosition(DataListCallback<PositionInfo> callback, string instrument)
		{
			Request<InvestorPositionField>((api, id) => api.ReqQryInvestorPosition(Query(instrument), id), (list, error) => ReplyList(callback, error, list.Select(p => new PositionInfo
			{
				InstrumentID = p.InstrumentID, Direction = p.PosiDirection == PosiDirection.Long ? DirectionType.Buy : DirectionType.Sell, Position = p.Position,
				OpenCost = (decimal)p.OpenCost, UseMargin = (decimal)p.UseMargin
			})));
		}

		public void QueryInvestorPositionDetail(DataListCallback<PositionDetailInfo> callback, string instrument)
		{
			Request<InvestorPositionDetailField>((api, id) => api.ReqQryInvestorPositionDetail(Query(instrument), id), (list, error) => ReplyList(callback, error, list.Select(p => new PositionDetailInfo
			{
				InstrumentID = p.InstrumentID, TradeID = p.TradeID, Direction = p.Direction == Direction.Buy ? DirectionType.Buy : DirectionType.Sell, OpenDate = p.OpenDate,
				OpenPrice = (decimal)p.OpenPrice, Volume = p.Volume, Margin = (decimal)p.Margin
			})));
		}

		public void QueryInstrument(DataListCallback<InstrumentInfo> callback, string instrument)
		{
			Request<InstrumentField>((api, id) => api.ReqQryInstrument(Query(instrument), id), (list, error) => ReplyList(callback, error, list.Select(p => new InstrumentInfo
			{
				InstrumentID = p.InstrumentID, InstrumentName = p.InstrumentName, ExchangeID = p.ExchangeID, VolumeMultiple = p.VolumeMultiple, PriceTick = (decimal)p.PriceTick
			})));
		}

		/// <summary>
		/// Query fields made from the broker id and the user stored at login. instrument may be
		/// null.
		/// </summary>
		private QryField Query(string instrument)
		{
			return new QryField { BrokerID = _brokerID, InvestorID = _userID, InstrumentID = instrument };
		}

		/// <summary>
		/// Sends one request; done gets its records once the last has come, or the error.
		/// </summary>
		private void Request<T>(Func<TraderApi, int, int> send, Action<List<T>, string> done)
		{
			// _api is read once, so the send goes to the instance checked here even if Connect
			// swaps _api meanwhile.
			var api = _api;
			var records = new List<T>();
			var id = Interlocked.Increment(ref _requestID);
			// The records list belongs to this request alone. done runs once, when last is set,
			// with the records gathered up to then.
			_requests[id] = (record, error, last) =>
			{
				if (record is T)
				{
					records.Add((T)record);
				}
				if (last)
				{
					Call(() => done(records, error));
				}
			};
			Action<object, string, bool> handler;
			// When nothing could be sent, the handler fails here. TryRemove keeps it from running
			// a second time if FailRequests already took it.
			if ((api == null || !_connected || send(api, id) != 0) && _requests.TryRemove(id, out handler))
			{
				handler(null, Disconnected, true);
			}
		}

		private void Answer(int id, object record, RspInfo info, bool last)
		{
			// No info, or an ErrorID of 0, counts as success.
			var error = info != null && info.ErrorID != 0 ? info.ErrorMsg : null;
			Action<object, string, bool> handler;
			// Records before the last one are added to the list and leave the handler filed. An
			// error ends the request even when it is not marked last. For example, r1 (not last)
			// then r2 (last) give done([r1, r2], null).
			if ((last || error != null ? _requests.TryRemove(id, out handler) : _requests.TryGetValue(id, out handler)))
			{
				handler(record, error, last || error != null);
			}
		}

		private void OrderReturned(OrderField field)
		{
			DataCallback<OrderInfo> pending;
			// Only this session's returns can settle an insert, so a return with the same order
			// ref from another session takes nothing.
			if (field.SessionID == _sessionID && _inserts.TryRemove(field.OrderRef == null ? string.Empty : field.OrderRef, out pending))
			{
				Reply(pending, null, ToOrder(field));
			}
			// A cancel is settled only once the order shows as cancelled. Other returns of that
			// order leave it waiting.
			if (field.Status == OrderStatus.Canceled && _cancels.TryRemove(field.OrderSysID == null ? string.Empty : field.OrderSysID, out pending))
			{
				Reply(pending, null, ToOrder(field));
			}
			// Every return from the current API is published, whether or not it settled a
			// callback.
			Call(() => ServiceProvider.GetEvent<OrderReturnEvent>().Publish(ToOrder(field)));
		}

		private void Release()
		{
			TraderApi api;
			lock (_lock)
			{
				api = _api;
				_api = null;
				_connectCallback = null;
			}
			_connected = _logined = false;
			if (api != null)
			{
				// The old API is released outside the lock, after the flags are cleared.
				api.Release();
			}
			FailRequests(Disconnected);
		}

		private void FailRequests(string error)
		{
			// Keys is read as a snapshot. TryRemove lets each handler fail only once, even when
			// Answer removes it at the same moment.
			foreach (var id in _requests.Keys)
			{
				Action<object, string, bool> handler;
				if (_requests.TryRemove(id, out handler))
				{
					handler(null, error, true);
				}
			}
		}

		/// <summary>
		/// Prices become decimal, side and offset also get text, and OrderStatus takes the status
		/// message text.
		/// </summary>
		private static OrderInfo ToOrder(OrderField field)
		{
			var buy = field.Direction == Direction.Buy;
			return new OrderInfo
			{
				InstrumentID = field.InstrumentID, ExchangeID = field.ExchangeID, OrderSysID = field.OrderSysID, OrderLocalID = field.OrderLocalID, OrderRef = field.OrderRef,
				Direction = buy ? DirectionType.Buy : DirectionType.Sell, DirectionText = buy ? "买" : "卖", CombOffsetFlag = field.Offset == OffsetFlag.Open ? "开仓" : "平仓",
				OrderPrice = (decimal)field.LimitPrice, OrderQuantity = field.Volume, TradedQuantity = field.VolumeTraded, OrderStatus = field.StatusMsg
			};
		}

		private static TradeInfo ToTrade(TradeField field)
		{
			return new TradeInfo
			{
				InstrumentID = field.InstrumentID, ExchangeID = field.ExchangeID, OrderSysID = field.OrderSysID, TradeID = field.TradeID,
				Direction = field.Direction == Direction.Buy ? DirectionType.Buy : DirectionType.Sell, OpenCloseFlag = field.Offset == OffsetFlag.Open ? OpenCloseFlag.Open : OpenCloseFlag.Close,
				TradePrice = (decimal)field.Price, TradeQuantity = field.Volume
			};
		}

		/// <summary>
		/// The outcome counts as success when error is null. The callback runs through Call, and a
		/// null callback is skipped.
		/// </summary>
		private static void Reply(DataCallback callback, string error, object result = null)
		{
			if (callback != null)
			{
				Call(() => callback(new DataResult { IsSuccess = error == null, Error = error, Result = result }));
			}
		}

		private static void Reply<T>(DataCallback<T> callback, string error, T result)
		{
			if (callback != null)
			{
				Call(() => callback(new DataResult<T> { IsSuccess = error == null, Error = error, Result = result }));
			}
		}

		private static void ReplyList<T>(DataListCallback<T> callback, string error, IEnumerable<T> items)
		{
			if (callback != null)
			{
				// items is enumerated inside Call, so a converter that throws is logged the same
				// way as a callback error.
				Call(() => callback(new DataListResult<T> { IsSuccess = error == null, Error = error, Result = new ObservableCollection<T>(items) }));
			}
		}

		/// <summary>
		/// Exceptions from callbacks and event subscribers are logged and go no further.
		/// </summary>
		private static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				LogHelper.Error("期货接口回调异常", ex);
			}
		}
	}
}
