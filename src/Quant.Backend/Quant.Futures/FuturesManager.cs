/*
 * Wraps one shared CTP trade adapter behind static methods for connecting, authenticating, logging
 * in, confirming settlement, placing and cancelling orders, and querying accounts, positions,
 * trades and instruments. The adapter is built once in the static constructor, and every method
 * routes through that single instance, so connection and login state are shared by all callers in
 * the process. TryFuturesServer runs the sequence: pick a server, probe it, connect, optionally
 * authenticate, then log in, and it records the outcome in ServerManager and FuturesApi flags. The
 * Sync methods turn the adapter's callback style into blocking calls by waiting on a
 * TaskCompletionSource for a timeout given in seconds.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Quant.Common;
using Quant.Common.Models;
using Quant.Core;
using Quant.Core.Security;
using Quant.Services;
using Quant.CTPTradeAdapter.Adapter;
using Quant.CTPTradeAdapter.Model;

namespace Quant.Futures
{
    public class FuturesManager
    {
        /// <summary>
        /// The single adapter instance used by every method, so all callers share its connection
        /// and login state.
        /// </summary>
        static TradeAdapter _ctpTrade;
        /// <summary>
        /// Runs once, before the first use of any member; if it throws, every later access to the
        /// type fails with a TypeInitializationException.
        /// </summary>
        static FuturesManager()
        {
            _ctpTrade = new TradeAdapter(ProfileSetting.DataDir);
            // Set here so the MAC address is in place before any Connect call can reach the
            // adapter.
            _ctpTrade.MacAddress = GlobalCache.MacAddress;
        }

        /// <summary>
        /// 尝试所有可用的期货服务器
        /// </summary>
        /// <param name="username"></param>
        /// <param name="secret"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static DataResult TryFuturesServer(string username, string secret, int timeout = 10)
        {
            // Each failure branch below sets Error on this object or replaces it, and the block
            // after the try logs any non-empty Error once.
            DataResult result = new DataResult();
            try
            {
                // The selection is stored as the current server even when it is null, which then
                // takes the failure branch below.
                ServerManager.CurrentFuturesServer = ServerManager.SelectBestServer(ServerManager.FuturesServers, true, 1000);
                if (ServerManager.CurrentFuturesServer != null)
                {
                    var server = ServerManager.CurrentFuturesServer;
                    var host = server.Host;
                    var port = server.Port;

                    // A 3000 ms reachability probe, separate from the caller's timeout, made
                    // before any adapter call.
                    if (!ServerManager.IsServerAlive(host, port, 3000))
                    {
                        result.Error = "连接期货交易服务器失败";
                    }
                    else
                    {
                        LogHelper.Info($"连接期货交易服务器{host}:{port}");
                        // When the adapter already reports a connection, connect and
                        // authentication are skipped and only login is attempted.
                        if (_ctpTrade.IsConnected())
                            result.IsSuccess = true;
                        else
                        {
                            var address = $"tcp://{host}:{port}";
                            // Bridges the adapter callback to a blocking wait; TrySetResult keeps
                            // a duplicate or late callback from throwing.
                            var connectTcs = new TaskCompletionSource<DataResult>();
                            DataCallback cb = delegate (DataResult arg)
                            {
                                connectTcs.TrySetResult(arg);
                            };
                            _ctpTrade.Connect(cb, server.OrgID, address);
                            // The timeout is in seconds, so the default 10 waits 10000 ms;
                            // connect, authenticate and login each get their own wait, so a call
                            // can block about 30 s plus the 3000 ms probe.
                            if (connectTcs.Task.Wait(timeout * 1000))
                            {
                                // The callback's result replaces the local one entirely, so its
                                // IsSuccess and Error decide what follows.
                                result = connectTcs.Task.Result;
                                // Authentication runs only after a successful connect and when
                                // an auth code is configured. Without one, the connect result
                                // decides whether login is attempted.
                                if(result.IsSuccess && !string.IsNullOrEmpty(GlobalCache.CTPAuthCode))
                                {
                                    var authTcs = new TaskCompletionSource<DataResult>();
                                    DataCallback authCb = delegate (DataResult arg)
                                    {
                                        authTcs.TrySetResult(arg);
                                    };
                                    _ctpTrade.Authenticate(authCb, username, GlobalCache.CTPProductInfo, GlobalCache.CTPAuthCode);
                                    // On timeout, the successful connect result is kept but marked
                                    // failed with a timeout message.
                                    if (authTcs.Task.Wait(timeout * 1000))
                                    {
                                        result = authTcs.Task.Result;
                                    }
                                    else
                                    {
                                        result.IsSuccess = false;
                                        result.Error = "连接期货交易服务器超时";
                                    }
                                    // A failed or timed-out authentication disconnects, so the
                                    // next attempt connects fresh rather than reusing a connection
                                    // that IsConnected would report.
                                    if (!result.IsSuccess)
                                        _ctpTrade.Disconnect(null);
                                }
                            }
                            else
                            {
                                result.Error = "连接期货交易服务器超时";
                            }
                        }
                        // This flag reflects connect and authentication only; login success is
                        // recorded separately in FuturesApi.IsLogined.
                        ServerManager.IsFuturesServerConnected = result.IsSuccess;
                        if (result.IsSuccess)
                        {
                            var loginTcs = new TaskCompletionSource<DataResult>();
                            DataCallback callback = delegate (DataResult arg)
                            {
                                loginTcs.TrySetResult(arg);
                            };
                            // The secret arrives RSA-encrypted and is decrypted with the account
                            // private key only at this point, just before it is passed to the
                            // login request.
                            _ctpTrade.UserLogin(callback, username, SecurityHelper.RSADecrypt(secret, GlobalCache.AccountPrivateKey));
                            // The login wait uses the same per-step timeout as connect and
                            // authentication.
                            if (loginTcs.Task.Wait(timeout * 1000))
                            {
                                result = loginTcs.Task.Result;
                            }
                            else
                            {
                                result.IsSuccess = false;
                                result.Error = "登录超时";
                            }
                        }
                    }
                }
                else
                {
                    result.Error = "连接期货交易服务器失败";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from decryption or from the adapter calls, is
                // turned into a single generic error, and the adapter is left in whatever state it
                // reached.
                LogHelper.Error("连接期货交易服务器异常", ex);
                result.IsSuccess = false;
                result.Error = "连接期货交易服务器异常";
            }
            if(!string.IsNullOrEmpty(result.Error))
            {
                LogHelper.Error(result.Error);
            }
            // Mirrors the final result, so a failed connect or authentication also clears the
            // logged-in flag.
            FuturesApi.IsLogined = result.IsSuccess;
            return result;
        }

        /// <summary>
        /// 断开服务器连接
        /// </summary>
        public static void DisconnectFuturesServer()
        {
            try
            {
                // A logged-in session is logged out first, and the disconnect happens inside the
                // logout callback, so it waits for the logout reply; without a logged-in session
                // it disconnects at once.
                if (_ctpTrade.IsConnected())
                {
                    if (_ctpTrade.IsLogined())
                        _ctpTrade.UserLogout(delegate (DataResult result)
                        {
                            _ctpTrade.Disconnect(null);
                        });
                    else
                        _ctpTrade.Disconnect(null);
                }
                // Cleared right away, even while a disconnect may still be waiting on the logout
                // reply; any exception in this method is swallowed.
                ServerManager.IsFuturesServerConnected = false;
            }
            catch
            { }
        }

        public static void QuerySettlementInfo(DataCallback callback)
        {
            _ctpTrade.QuerySettlementInfo(callback);
        }

        /// <summary>
        /// CTP确认上次历史结算信息
        /// </summary>
        public static void SettlementInfoConfirm(DataCallback callback)
        {
            _ctpTrade.SettlementInfoConfirm(callback);
        }

        /// <summary>
        /// CTP确认上次历史结算信息
        /// </summary>
        /// <returns></returns>
        public static DataResult SyncSettlementInfoConfirm(int timeout = 10)
        {
            // Uses the same blocking pattern as the connect steps, with the timeout given in
            // seconds.
            DataResult result = new DataResult();
            var tcs = new TaskCompletionSource<DataResult>();
            SettlementInfoConfirm(delegate (DataResult arg)
            {
                tcs.TrySetResult(arg);
            });
            // Result is read only after Wait returns true, and a null callback result is treated
            // the same as a timeout.
            if (!tcs.Task.Wait(timeout * 1000) || tcs.Task.Result == null)
            {
                result.Error = "确认结算超时";
                result.IsSuccess = false;
                return result;
            }
            // Only success and the error text are carried over from the callback result.
            result.IsSuccess = tcs.Task.Result.IsSuccess;
            if (!result.IsSuccess)
            {
                result.Error = $"确认结算失败：{tcs.Task.Result.Error}";
            }
            return result;
        }

        public static void QuerySettlementInfoConfirm(DataCallback callback)
        {
            _ctpTrade.QuerySettlementInfoConfirm(callback);
        }

        /// <summary>
        /// 下单接口
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="param"></param>
        public static void OrderInsert(DataCallback<OrderInfo> callback, OrderParameter param)
        {
            // Price is converted to double before being handed to the adapter.
            _ctpTrade.InsertOrder(callback, param.InstrumentID, param.OpenCloseFlag, param.Direction, (double)param.Price, param.Quantity, param.OrderRef);
        }

        /// <summary>
        /// 下单接口(库内部使用)
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="instrumentID"></param>
        /// <param name="offsetFlag"></param>
        /// <param name="direction"></param>
        /// <param name="price"></param>
        /// <param name="volume"></param>
        /// <param name="orderRef"></param>
        public static void OrderInsert(DataCallback<OrderInfo> callback, string instrumentID, OpenCloseFlag offsetFlag, DirectionType direction, double price, int volume, string orderRef = "")
        {
            // orderRef defaults to an empty string and is passed to the adapter unchanged.
            _ctpTrade.InsertOrder(callback, instrumentID, offsetFlag, direction, price, volume, orderRef);
        }

        /// <summary>
        /// 撤单
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="param"></param>
        public static void CancelOrder(DataCallback<OrderInfo> callback, CancelOrderParameter param)
        {
            _ctpTrade.CancelOrder(callback, param);
        }

        /// <summary>
        /// 根据挂单信息发出撤单指令(库内部使用)
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static DataResult SyncCancelOrder(CancelOrderParameter param, int timeout = 10)
        {
            DataResult result = new DataResult();
            var tcs = new TaskCompletionSource<DataResult<OrderInfo>>();
            CancelOrder(delegate(DataResult<OrderInfo> arg)
            {
                tcs.TrySetResult(arg);
            }, param);
            // A null callback result is reported as a timeout, the same way as in
            // SyncSettlementInfoConfirm.
            if (!tcs.Task.Wait(timeout * 1000) || tcs.Task.Result == null)
            {
                result.Error = "撤单超时";
                result.IsSuccess = false;
                return result;
            }
            result.IsSuccess = tcs.Task.Result.IsSuccess;
            if (!result.IsSuccess)
            {
                // The failure message combines the trimmed OrderSysID from the request with the
                // adapter's error text.
                result.Error = $"报单编号：{param.OrderSysID.Trim()} 撤单失败。原因：{tcs.Task.Result.Error}";
            }
            return result;
        }

        /// <summary>
        /// Pass-through: the account data arrives only through the callback.
        /// </summary>
        public static void QueryFund(DataCallback<AccountInfo> callback)
        {
            _ctpTrade.QueryAccount(callback);
        }

        /// <summary>
        /// 查询CTP交易服务器中的报单
        /// </summary>
        /// <param name="callback"></param>
        public static void QueryOrder(DataListCallback<OrderInfo> callback)
        {
            _ctpTrade.QueryOrder(callback);
        }

        /// <summary>
        /// 查询期货交易服务器当前持仓，instrument可以为空
        /// </summary>
        /// <param name="instrument"></param>
        public static void QueryPosition(DataListCallback<PositionInfo> callback, string instrument = null)
        {
            // instrument may be null, as the default value, and is forwarded unchanged to the
            // adapter.
            _ctpTrade.QueryPosition(callback, instrument);
        }

        /// <summary>
        /// 查询期货交易服务器当前持仓明细，instrument可以为空
        /// </summary>
        /// <param name="instrument"></param>
        public static void QueryPositionDetail(DataListCallback<PositionDetailInfo> callback, string instrument = null)
        {
            _ctpTrade.QueryInvestorPositionDetail(callback, instrument);
        }

        /// <summary>
        /// 查询CTP交易服务器合约持仓(库内部使用)
        /// </summary>
        /// <returns></returns>
        public static DataResult SyncQueryPosition(string instrument, int timeout = 10)
        {
            // The returned DataResult carries the position list in its Result property.
            DataResult result = new DataResult();
            var tcs = new TaskCompletionSource<DataListResult<PositionInfo>>();
            QueryPosition(delegate (DataListResult<PositionInfo> arg)
            {
                tcs.TrySetResult(arg);
            }, instrument);
            // On timeout, Result is set to an empty collection rather than null, so callers can
            // iterate it without a null check.
            if (!tcs.Task.Wait(timeout * 1000) || tcs.Task.Result == null)
            {
                result.Error = "查询持仓超时";
                result.IsSuccess = false;
                result.Result = new ObservableCollection<PositionInfo>();
                return result;
            }
            result.IsSuccess = tcs.Task.Result.IsSuccess;
            // A failed query or a null list also yields an empty collection; callers tell a
            // failure from "no positions" only by IsSuccess.
            if (result.IsSuccess && tcs.Task.Result.Result != null)
            {
                result.Result = tcs.Task.Result.Result;
            }
            else
            {
                result.Result = new ObservableCollection<PositionInfo>();
            }
            return result;
        }

        /// <summary>
        /// Pass-through: trades arrive as a list through the callback.
        /// </summary>
        public static void QueryTrade(DataListCallback<TradeInfo> callback)
        {
            _ctpTrade.QueryTrade(callback);
        }

        /// <summary>
        /// 查询合约信息，instrument可以为空
        /// </summary>
        /// <param name="instrument"></param>
        public static void QueryInstrument(DataListCallback<InstrumentInfo> callback, string instrument = null)
        {
            // A null instrument is forwarded as-is, as in QueryPosition.
            _ctpTrade.QueryInstrument(callback, instrument);
        }
    }
}
