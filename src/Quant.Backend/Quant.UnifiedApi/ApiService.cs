using System;
using System.Collections.Generic;
using System.Linq;
using Quant.Core.Concurrent;
using Quant.Common.Models;

namespace Quant.UnifiedApi
{
    /// <summary>
    /// api的升级包装
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// This class owns the single native feed wrapper for its whole lifetime, and every
        /// pass-through below goes to this one instance.
        /// </summary>
        SipMarketApi _api;
        /// <summary>
        /// 订阅列表，key=market+code+serviceid+[level2]，value=count
        /// </summary>
        ConcurrentList<SubscribeInfo> _subscribeList = new ConcurrentList<SubscribeInfo>();

        /// <summary>
        /// The group calls join codes into one string with this separator, so no individual code
        /// may contain a comma.
        /// </summary>
        string _separator = ",";
        public ApiService()
        {
            _api = new SipMarketApi();
        }

        /// <summary>
        /// This keeps a reference count keyed by market, code, service ID and level-2 flag, and it
        /// returns the count as it was before the increment. The first caller gets 0, which tells
        /// SubscribeByCode that the feed still has to be asked. Three subscribes to the same key
        /// return 0, 1 and 2 and leave Count at 3.
        /// </summary>
        int AddSubscribeCount(string market, string stockCode,byte mode, int serviceID,bool isLevel2=false)
        {
            // The lookup, the add and the increment are one step under the list's lock, so two
            // threads subscribing the same key never both see 0.
            lock (_subscribeList)
            {
                var count = 0;
                // Mode is not part of the key. Two subscribes that differ only in mode share one
                // entry.
                var item = _subscribeList.FirstOrDefault(p => p.Market == market && p.StockCode == stockCode && p.ServiceID == serviceID && p.IsLevel2 == isLevel2);
                if (item != null)
                {
                    count = item.Count;
                }
                else
                {
                    // A new entry starts at count 0 and is added before the increment, so it is
                    // already in the list when this method returns 0.
                    item = new SubscribeInfo()
                    {
                        Market = market,
                        StockCode = stockCode,
                        ServiceID = serviceID,
                        IsLevel2 = isLevel2
                    };
                    _subscribeList.Add(item);
                }
                item.Count = count + 1;
                // The most recent caller's mode overwrites the stored one, and that stored mode is
                // what SubscribeStockList uses when it replays after a reconnect.
                item.Mode = mode;
                return count;
            }
        }

        /// <summary>
        /// This returns the count as it was before the decrement and removes the entry once the
        /// count reaches 0. A key that is not in the list returns 0 and changes nothing. For
        /// example, with Count 2 a call returns 2 and leaves 1; the next call returns 1 and removes
        /// the entry.
        /// </summary>
        int ReleaseSubscribeCount(string market, string stockCode,  int serviceID, bool isLevel2 = false)
        {
            lock (_subscribeList)
            {
                var count = 0;
                var item = _subscribeList.FirstOrDefault(p => p.Market == market && p.StockCode == stockCode && p.ServiceID == serviceID && p.IsLevel2 == isLevel2);
                if (item != null)
                {
                    count = item.Count;
                    // An entry held at 0 is never decremented below zero.
                    if (count > 0)
                    {
                        item.Count = count - 1;
                        if (item.Count <= 0)
                        {
                            _subscribeList.Remove(item);
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// 重新订阅
        /// </summary>
        public void SubscribeStockList()
        {
            // This replays every counted subscription to the feed, for example after a reconnect.
            // Only entries created through SubscribeByCode or SubscribeByGroup are replayed.
            // Abstract-ID and market-wide subscriptions are not tracked here.
            if (_subscribeList.Count > 0)
            {
                // The loop runs over a copy of the list taken when it starts, so another thread's
                // unsubscribe cannot shrink it under the loop.
                foreach (var subscribeInfo in _subscribeList)
                {
                    // isInit = true skips AddSubscribeCount, so replaying leaves the reference
                    // counts unchanged and always reaches the feed.
                    SubscribeByCode(subscribeInfo.Market, subscribeInfo.StockCode, subscribeInfo.Mode, subscribeInfo.ServiceID, subscribeInfo.IsLevel2, true);
                }
            }
        }

        #region 订阅

        /// <summary>
        /// 根据摘要ID订阅
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mode"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int SubscribeByAbstractID(uint id, byte mode, uint pos)
        {
            // Abstract-ID subscriptions bypass the reference counts, so SubscribeStockList never
            // replays them.
            return _api.SubscribeByAbstractID(id, mode, pos);
        }


        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int UnSubscribeByAbstractID(uint id)
        {
            return _api.UnsubscribeByAbstractID(id);
        }

        /// <summary>
        /// 根据多个摘要ID订阅
        /// </summary>
        /// <returns></returns>
        public int SubscribeByAbstractIDS(uint[] ids, byte[] modes, uint[] poss, byte[] errorCodes, int size)
        {
            // This is passed through as-is. The arrays are expected to hold at least size
            // elements, and errorCodes receives the per-item results from the feed.
            return _api.SubscribeByAbstractIDS(ids, modes, poss, errorCodes, size);
        }


        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int UnSubscribeByAbstractIDS(uint[] ids, int size)
        {
            return _api.UnsubscribeByAbstractIDS(ids, size);
        }


        /// <summary>
        /// 订阅某个品种的行情、逐笔或快照。订阅后，以后才会收到该品种实时的行情数据。
        /// </summary>
        /// <param name="market">市场内代码</param>
        /// <param name="stockCode">证券代码</param>
        /// <param name="mode">订阅类型</param>
        /// <param name="serviceID">数据类型</param>
        /// <param name="isLevel2">是否level2</param>
        /// <param name="isInit">是否初始化时订阅由api调用</param>
        /// <returns></returns>
        public int SubscribeByCode(string market, string stockCode, byte mode, int serviceID,bool isLevel2 = false,bool isInit = false)
        {
            // A serviceID of 4 is resolved to the market's actual service ID before counting. The
            // counting key therefore holds the resolved ID, and it matches the ID that
            // UnsubscribeByCode resolves in the same way.
            if (serviceID == SipMarketApi.ID_STOCK_MARKETDATA)
            {
                serviceID = SipMarketApi.GetMarketServiceID( market,isLevel2);
            }
            //若订阅次数>0，则不再请求
            if ((!isInit?AddSubscribeCount(market, stockCode, mode, serviceID, isLevel2):0) > 0) { return 0; }
            // This is reached only when the key had no earlier subscriber, or during a replay.
            // Later subscribers to the same key return 0 without contacting the feed. A failed
            // first request gives its reference back, so the next subscribe asks the feed again.
            var result = _api.SubscribeByCode(market, stockCode, mode, serviceID);
            if (result != 0 && !isInit)
            {
                ReleaseSubscribeCount(market, stockCode, serviceID, isLevel2);
            }
            return result;
        }

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="serviceID"></param>
        /// <param name="isLevel2">是否level2</param>
        /// <returns></returns>
        public int UnsubscribeByCode(string market, string stockCode, int serviceID, bool isLevel2 = false)
        {
            if (serviceID == SipMarketApi.ID_STOCK_MARKETDATA)
            {
                // This uses the same resolution as SubscribeByCode, so both calls look up the same
                // counting key.
                serviceID = SipMarketApi.GetMarketServiceID(market, isLevel2);
            }
            //若订阅次数>1，则不再请求
            if (ReleaseSubscribeCount(market, stockCode, serviceID, isLevel2) > 1) { return 0; }
            // The feed is asked to unsubscribe only when the count before the decrement was 0 or
            // 1, meaning this was the last holder or the key was never counted. With other holders
            // left, the method returns 0 and the feed keeps sending.
            return _api.UnsubscribeByCode(market, stockCode, serviceID);
        }

        /// <summary>
        /// 订阅market市场全部数据, mode取值：ST_MODE_REALTIME
        /// </summary>
        /// <param name="market"></param>
        /// <param name="mode"></param>
        /// <param name="serviceID"></param>
        /// <returns></returns>
        public int SubscribeByMarket(string market, byte mode, int serviceID)
        {
            // Market-wide subscriptions are not counted. An UnsubscribeByMarket call always
            // reaches the feed, whatever other callers still want.
            return _api.SubscribeByMarket(market, mode, serviceID);
        }

        /// <summary>
        /// 取消订阅market市场全部数据
        /// </summary>
        /// <param name="market"></param>
        /// <param name="serviceID"></param>
        /// <returns></returns>
        public int UnsubscribeByMarket(string market, int serviceID)
        {
            return _api.UnsubscribeByMarket(market, serviceID);
        }

        /// <summary>
        /// 订阅某些品种的行情、逐笔或快照。订阅后，以后才会收到这些品种实时的行情数据。
        /// </summary>
        /// <param name="market"></param>
        /// <param name="code"></param>
        /// <param name="mode"></param>
        /// <param name="serviceID"></param>
        /// <returns></returns>
        public int SubscribeByGroup(string market, string[] codes, byte mode, int serviceID)
        {
            for (var i = 0; i < codes.Length; i++)
            {
                // Each code gains one reference, but unlike SubscribeByCode the feed request below
                // is always sent. serviceID 4 is not resolved here, and isLevel2 is fixed at
                // false. As a result, group and single-code subscriptions share a key only when
                // the serviceID is passed already resolved and the level-2 flag is false.
                AddSubscribeCount(market, codes[i], mode, serviceID, false);
            }
            // An empty codes array still sends a request, with an empty code string. A failed
            // request gives the references back, as SubscribeByCode does.
            var result = _api.SubscribeByGroup(market, string.Join(_separator, codes), mode, serviceID);
            if (result != 0)
            {
                for (var i = 0; i < codes.Length; i++)
                {
                    ReleaseSubscribeCount(market, codes[i], serviceID, false);
                }
            }
            return result;
        }

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="market"></param>
        /// <param name="code"></param>
        /// <param name="serviceID"></param>
        /// <returns></returns>
        public int UnsubscribeByGroup(string market, string[] codes, int serviceID)
        {
            var released = new List<string>();
            for (var i = 0; i < codes.Length; i++)
            {
                // Each code loses one reference; as in UnsubscribeByCode, only the codes that no
                // other subscriber still holds go to the feed.
                if (ReleaseSubscribeCount(market, codes[i], serviceID, false) <= 1)
                {
                    released.Add(codes[i]);
                }
            }
            if (released.Count == 0) { return 0; }
            return _api.UnsubscribeByGroup(market, string.Join(_separator, released), serviceID);
        }

        /// <summary>
        /// 移除所有的订阅
        /// </summary>
        /// <returns></returns>
        public int UnsubscribeAll()
        {
            // The counts are cleared before the feed call, so nothing is replayed by
            // SubscribeStockList afterwards, even if the feed call fails.
            _subscribeList.Clear();
            return _api.UnsubscribeAll();
        }

        #endregion

        #region 连接

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            // The flag is cleared before the native disconnect, so it reads false even if that
            // call throws.
            IsConnected = false;
            _api.Disconnect();
        }

        /// <summary>
        /// 释放会话，再次连接前须重新 Create
        /// </summary>
        public void Destroy()
        {
            IsConnected = false;
            _api.Destroy();
        }

        #endregion

        #region 配置

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="slibpath"></param>
        /// <param name="funData"></param>
        /// <param name="pParamData"></param>
        /// <param name="funError"></param>
        /// <param name="pParamMsg"></param>
        /// <param name="bSnapshot"></param>
        /// <param name="bAutoReRss"></param>
        /// <returns></returns>
        public bool Create(string slibpath, SipMarketApi.ONRECEIVEDATA funData, IntPtr pParamData, SipMarketApi.ONERRORMSG funError, IntPtr pParamMsg, bool bSnapshot, bool bAutoReRss)
        {
            // A native result of 0 maps to false; any other value maps to true.
            return _api.Create(slibpath, funData, pParamData, funError, pParamMsg, bSnapshot, bAutoReRss) != 0;
        }
        #endregion

        #region 设置代理服务器
        /// <summary>
        /// 设置代理服务器，需要在连接之前设置
        /// </summary>
        /// <param name="type"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public int SetProxyServer(ProxyType type, string host, int port, string user, string secret)
        {
            // The enum is cast to int, so the ProxyType values must line up with the codes the
            // feed expects. Call this before connecting.
            return _api.SetProxyServer((int)type, host, port, user, secret);
        }

        #endregion

        #region 连接行情服务器

        /// <summary>
        /// 通过静态行情服务器连接行情服务器。
        /// </summary>
        /// <param name="serverIP"></param>
        /// <param name="serverPort"></param>
        /// <param name="username"></param>
        /// <param name="secret"></param>
        /// <param name="infoIP"></param>
        /// <param name="infoPort"></param>
        /// <param name="loginMode"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public int ConnectByStatic(string serverIP, int serverPort, string username, string secret, string infoIP, int infoPort, int loginMode, int timeout)
        {
            // IsConnected becomes true only on a result of 0, and any failure sets it back to
            // false. The flag is not updated by later drops from the feed; only Disconnect and the
            // connect calls change it.
            var nResult = _api.ConnectByStatic(serverIP, serverPort, username, secret, infoIP, infoPort, loginMode, timeout);
            IsConnected = nResult == 0;
            return nResult;
        }

        /// <summary>
        ///通过动态行情服务器连接行情服务器
        /// </summary>
        /// <param name="ip">动态行情服务器IP</param>
        /// <param name="port">动态行情服务器端口</param>
        /// <param name="ipType">动态行情服务器IP类型：IP_TYPE_IPV4 or IP_TYPE_IPV6</param>
        /// <param name="wanType">动态行情服务器网络类型： WAN_TYPE_CASTNET or WAN_TYPE_CASTIB or WAN_TYPE_CERINET</param>
        /// <param name="username"></param>
        /// <param name="secret"></param>
        /// <param name="loginMode">登录模式：NL_MODE_OPEN or NL_MODE_AUTH or NL_MODE_AUTO</param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public int ConnectByDynamic(string ip, int port, int ipType, int wanType, string username, string secret, int loginMode, int timeout)
        {
            // This follows the same rule as ConnectByStatic: only a result of 0 marks the service
            // as connected.
            var nResult = _api.ConnectByDynamic(ip, port, ipType, wanType, username, secret, loginMode, timeout);
            IsConnected = nResult == 0;
            return nResult;
        }

        #endregion

        #region 静态行情

        /// <summary>
        /// 一次性取得股票快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="marketData"></param>
        /// <returns></returns>
        public int GetStockMarketData(string market, string stockCode, IntPtr marketData)
        {
            // This always goes to the level-1 snapshot call. There is no level-2 variant behind
            // this method.
            return _api.GetStockMarketL1Data(market, stockCode, marketData);
        }

        /// <summary>
        /// 向api服务器请求股票快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="marketData"></param>
        /// <returns></returns>
        public int ReqStockMarketData(string market, string stockCode, IntPtr marketData)
        {
            return _api.ReqStockMarketL1Data(market, stockCode, marketData);
        }

        /// <summary>
        /// 一次性取得指数快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="indexData"></param>
        /// <returns></returns>
        public int GetIndexMarketData(string market, string stockCode, IntPtr indexData)
        {
            return _api.GetIndexMarketData(market, stockCode, indexData);
        }

        /// <summary>
        /// 向api服务器请求指数快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="indexData"></param>
        /// <returns></returns>
        public int ReqIndexMarketData(string market, string stockCode, IntPtr indexData)
        {
            return _api.ReqIndexMarketData(market, stockCode, indexData);
        }

        /// <summary>
        /// 一次性取得期货快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="marketData"></param>
        /// <returns></returns>
        public int GetFuturesMarketData(string market, string stockCode, IntPtr marketData)
        {
            return _api.GetFuturesMarketData(market, stockCode, marketData);
        }

        /// <summary>
        /// 向api服务器请求期货快照行情
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="marketData"></param>
        /// <returns></returns>
        public int ReqFuturesMarketData(string market, string stockCode, IntPtr marketData)
        {
            return _api.ReqFuturesMarketData(market, stockCode, marketData);
        }

        #endregion

        #region 动态行情

        /// <summary>
        /// 生成摘要数据请求
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="serviceID"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public int GenerateAbstract(string market, string stockCode, int serviceID, ref uint uid)
        {
            // The feed writes the generated ID into uid. That ID is what SubscribeByAbstractID and
            // ReqDataByAbstractID later take.
            return _api.GenerateAbstract(market, stockCode, serviceID, ref uid);
        }

        /// <summary>
        /// 批量请求多个摘要的数据
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int ReqDataByAbstractID(IntPtr pt, int size)
        {
            return _api.ReqDataByAbstractID(pt, size);
        }

        /// <summary>
        /// 请求某交易日的市场技术数据，逐笔、委托队列数据。
        /// </summary>
        /// <param name="market"></param>
        /// <param name="stockCode"></param>
        /// <param name="serviceID"></param>
        /// <param name="pos"></param>
        /// <param name="pt"></param>
        /// <param name="size"></param>
        /// <param name="receivedSize"></param>
        /// <returns></returns>
        public int ReqHistoryData(string market, string stockCode, int serviceID, uint pos, IntPtr pt, int size, ref int receivedSize)
        {
            // pt must point to at least size bytes. receivedSize returns how much the feed wrote.
            return _api.ReqHistoryData(market, stockCode, serviceID, pos, pt, size, ref receivedSize);
        }

        #endregion

        #region 代码表
        /// <summary>
        /// 取得某市场的代码表第一条记录
        /// </summary>
        /// <param name="market"></param>
        /// <param name="pos"></param>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public bool GetCodeTableFirst(string market, ref SipMarketApi.tPOSMAP pos, ref SipMarketApi.Security_Code pCode)
        {
            // pos carries the iteration position. Pass the pos filled in here to GetCodeTableNext
            // to continue from this record.
            return _api.GetCodeTableFirst(market, ref pos, ref pCode);
        }

        /// <summary>
        /// 取得某市场的代码表下一条记录
        /// </summary>
        /// <param name="market"></param>
        /// <param name="pos"></param>
        /// <param name="pCode"></param>
        /// <returns></returns>
        public bool GetCodeTableNext(string market, ref SipMarketApi.tPOSMAP pos, ref SipMarketApi.Security_Code pCode)
        {
            // The bool result from the feed is passed through unchanged, and pos advances by ref
            // on each call.
            return _api.GetCodeTableNext(market, ref pos, ref pCode);
        }
        #endregion

        #region 公共消息，TDA在监控网关侧封装
        public int AddUserSignal(uint serviceID, string custID, string secret)
        {
            // serviceID, custID and secret are forwarded unchanged to the TDA user call.
            return _api.AddTdaUser(serviceID, custID, secret);
        }

        public int DeleteUserSignal(string custID)
        {
            // custID must parse as an unsigned 32-bit number. Convert.ToUInt32 throws
            // FormatException for non-numeric text and OverflowException for values outside the
            // uint range, and it returns 0 for null.
            return _api.DelTdaUser(1, Convert.ToUInt32(custID));
        }
        #endregion
    }
}
