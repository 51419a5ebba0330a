/*
 * Wraps a native market-data library behind a managed class: the constructor resolves each export
 * by name through LibraryWrapper into a private delegate field, and each public method forwards
 * its arguments to one of those delegates. Create opens a native session and stores its int
 * handle. Every other public instance method does nothing while that handle is zero, so Create has
 * to succeed before connecting, subscribing or requesting data. Exceptions from native calls are
 * logged and turned into -1, false or no effect instead of propagating. The nested structs
 * describe fixed native byte layouts with no padding, for reading native memory such as the IntPtr
 * buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using Quant.Core;
using System.Security;
using System.Runtime.ExceptionServices;

namespace Quant.UnifiedApi
{
	/// <summary>
	/// The class implements no interface and has no finalizer, so the native session opened by
	/// Create is released only when Destroy is called explicitly.
	/// </summary>
	public class SipMarketApi
    {
        /// <summary>
        /// Used both as the library name given to LibraryWrapper and in the load-failure log
        /// message, so renaming it changes both.
        /// </summary>
        public const string DllName = "sipuicom.dll";
        /// <summary>
        /// Stock service IDs numbered 0 to 9; they are plain ints handed straight to the native
        /// nServiceId parameters, and nothing in this class checks their range.
        /// </summary>
        public const int ID_STOCK_INDEXDATA = 0;
        public const int ID_STOCK_TRANSACTION = 1;
        public const int ID_STOCK_ORDERQUEUE = 2;
        public const int ID_STOCK_STEPORDER = 3;
        public const int ID_STOCK_MARKETDATA = 4;
        public const int ID_SH_MARKETDATA = 5;
        public const int ID_SZ_MARKETDATA = 6;
        public const int ID_MINUTE_KLINE = 7;
        public const int ID_BASEINFO = 8;
        public const int ID_SH_FASTDATA = 9;
        /// <summary>
        /// ID_SZ_FASTDATA is 5, the same number as ID_SH_MARKETDATA, so the two cannot be told
        /// apart once passed as an int. GetMarketServiceID returns ID_SZ_MARKETDATA (6), not this
        /// constant, for the SZ non-level-2 case.
        /// </summary>
        public const int ID_SZ_FASTDATA = 5;
        /// <summary>
        /// These IDs restart at 1 and 2, overlapping each other and the stock IDs above:
        /// ID_SHOP_BASEINFO, ID_SZOP_BASEINFO, ID_FUTURES_MARKETDATA and ID_STOCK_TRANSACTION are
        /// all 1. Every method here that takes nServiceId also takes a market string alongside it;
        /// the number by itself does not single out a feed.
        /// </summary>
        public const int ID_SHOP_BASEINFO = 1;
        public const int ID_SHOP_MARKETDATA = 2;
        public const int ID_SZOP_BASEINFO = 1;
        public const int ID_SZOP_MARKETDATA = 2;
        public const int ID_FUTURES_MARKETDATA = 1;
        public const int ID_HK_MARKETDATA = 2;
        public const int SIP_SVR_WAN = 0;
        public const int SIP_SVR_LAN = 1;
        public const int WAN_TC = 0;
        public const int UI_LOGIN_NORMAL = 0;
        public const int UI_LOGIN_UPLINK = 1;
        /// <summary>
        /// Typed byte to match the ucMode parameter of SubscribeByCode, SubscribeByMarket,
        /// SubscribeByGroup and SubscribeByAbstractID, so they pass without a cast.
        /// </summary>
        public const byte RSS_MODE_NEW = 0;
        public const byte RSS_MODE_INC = 1;
        /// <summary>
        /// Typed uint to match the uPos parameters of SubscribeByAbstractID and ReqHistoryData;
        /// UI_RSS_POSCUR is uint.MaxValue (4294967295), the far end of the range from the 0 of
        /// UI_RSS_POSSTART.
        /// </summary>
        public const uint UI_RSS_POSSTART = 0u;
        public const uint UI_RSS_POSCUR = uint.MaxValue;

        /// <summary>
        /// Each delegate field holds one native export and is assigned only in the constructor. If
        /// a lookup throws, that field and every one assigned after it stay null; calling a null
        /// field raises NullReferenceException, which the calling method's catch logs and turns
        /// into its failure result.
        /// </summary>
        private SipMarketApi.DelegateCreate create;
        private SipMarketApi.DelegateDestroy destroy;
        private SipMarketApi.DelegateConnectByStatic connectByStatic;
        private SipMarketApi.DelegateConnectByDynamic connectByDynamic;
        private SipMarketApi.DelegateDisconnect disconnect;
        private SipMarketApi.DelegateIsConnected isConnected;
        private SipMarketApi.DelegateSubscribeByCode subscribeByCode;
        private SipMarketApi.DelegateUnsubscribeByCode unsubscribeByCode;
        private SipMarketApi.DelegateSubscribeByMarket subscribeByMarket;
        private SipMarketApi.DelegateUnsubscribeByMarket unsubscribeByMarket;
        private SipMarketApi.DelegateSubscribeByGroup subscribeByGroup;
        private SipMarketApi.DelegateUnsubscribeByGroup unsubscribeByGroup;
        private SipMarketApi.DelegateUnsubscribeAll unsubscribeAll;
        private SipMarketApi.DelegateGetStockMarketL2Data getStockMarketL2Data;
        private SipMarketApi.DelegateGetStockMarketL1Data getStockMarketL1Data;
        private SipMarketApi.DelegateReqStockMarketL2Data reqStockMarketL2Data;
        private SipMarketApi.DelegateReqStockMarketL1Data reqStockMarketL1Data;
        private SipMarketApi.DelegateGetIndexMarketData getIndexMarketData;
        private SipMarketApi.DelegateReqIndexMarketData reqIndexMarketData;
        private SipMarketApi.DelegateGetCodeTableFirst getCodeTableFirst;
        private SipMarketApi.DelegateGetCodeTableNext getCodeTableNext;
        private SipMarketApi.DelegateSubscribeByAbstractID subscribeByAbstractID;
        private SipMarketApi.DelegateUnsubscribeByAbstractID unsubscribeByAbstractID;
        private SipMarketApi.DelegateSubscribeByAbstractIDS subscribeByAbstractIDS;
        private SipMarketApi.DelegateUnsubscribeByAbstractIDS unsubscribeByAbstractIDS;
        private SipMarketApi.DelegateGetFuturesMarketData getFuturesMarketData;
        private SipMarketApi.DelegateReqFuturesMarketData reqFuturesMarketData;
        private SipMarketApi.DelegateGenerateAbstract generateAbstract;
        private SipMarketApi.DelegateReqDataByAbstractID reqDataByAbstractID;
        private SipMarketApi.DelegateReqHistoryData reqHistoryData;
        private SipMarketApi.DelegateAddTdaUser addTdaUser;
        private SipMarketApi.DelegateDelTdaUser delTdaUser;
        private SipMarketApi.DelegateGetTdaUser getTdaUser;
        private SipMarketApi.DelegateSetProxyServer setProxyServer;
        /// <summary>
        /// Zero means no native session. Create sets it, and Destroy resets it to zero; Disconnect
        /// keeps it.
        /// </summary>
        private int _handle;
        /// <summary>
        /// Produces the delegates above; it is used only inside the constructor and kept as a field
        /// afterwards.
        /// </summary>
        private LibraryWrapper _wrapper;

        /// <summary>
        /// Does not throw when loading fails: the whole lookup sequence sits in one try, so the
        /// object is still built. Example: if the LibraryWrapper constructor throws, every delegate
        /// stays null, Create catches the resulting NullReferenceException and returns 0, and from
        /// then on each method returns its no-handle result.
        /// </summary>
        public SipMarketApi()
        {
            try
            {
                // The second argument is a one-element array holding another library name; it is
                // passed alongside DllName and used nowhere else in this class.
                this._wrapper = new LibraryWrapper(SipMarketApi.DllName, new string[] { "sipui2.dll" });
                // Lookups run top to bottom and stop at the first one that throws. Because create
                // comes first, a failure in a later lookup still leaves Create working, and only
                // the methods whose delegates are assigned at or after the failing line fail.
                this.create = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateCreate>("TDR_Create");
                this.destroy = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateDestroy>("TDR_Destroy");
                this.connectByStatic = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateConnectByStatic>("TDR_ConnectByStatic");
                this.connectByDynamic = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateConnectByDynamic>("TDR_ConnectByDynamic");
                // Several export names differ in capitalisation from their managed counterparts
                // (TDR_DisConnect here, TDR_UnSubscribeByAbstractID and
                // TDR_UnSubscribeByAbstractIDS below), so when editing a lookup copy the export's
                // spelling rather than the method's.
                this.disconnect = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateDisconnect>("TDR_DisConnect");
                this.isConnected = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateIsConnected>("TDR_IsConnected");
                this.subscribeByCode = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSubscribeByCode>("TDR_SubscribeByCode");
                this.unsubscribeByCode = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeByCode>("TDR_UnsubscribeByCode");
                this.subscribeByMarket = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSubscribeByMarket>("TDR_SubscribeByMarket");
                this.unsubscribeByMarket = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeByMarket>("TDR_UnsubscribeByMarket");
                this.subscribeByGroup = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSubscribeByGroup>("TDR_SubscribeByGroup");
                this.unsubscribeByGroup = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeByGroup>("TDR_UnsubscribeByGroup");
                this.unsubscribeAll = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeAll>("TDR_UnsubscribeAll");
                this.getStockMarketL1Data = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetStockMarketL1Data>("TDR_GetStockMarketL1Data");
                // The level-2 delegates bind to exports with no level in their names,
                // TDR_GetStockMarketData here and TDR_ReqStockMarketData two lines down, while the
                // level-1 delegates use the L1-suffixed exports.
                this.getStockMarketL2Data = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetStockMarketL2Data>("TDR_GetStockMarketData");
                this.reqStockMarketL1Data = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqStockMarketL1Data>("TDR_ReqStockMarketL1Data");
                this.reqStockMarketL2Data = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqStockMarketL2Data>("TDR_ReqStockMarketData");
                this.getIndexMarketData = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetIndexMarketData>("TDR_GetIndexMarketData");
                this.reqIndexMarketData = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqIndexMarketData>("TDR_ReqIndexMarketData");
                this.getCodeTableFirst = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetCodeTableFirst>("TDR_GetCodeTableFirst");
                this.getCodeTableNext = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetCodeTableNext>("TDR_GetCodeTableNext");
                this.subscribeByAbstractID = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSubscribeByAbstractID>("TDR_SubscribeByAbstractID");
                this.unsubscribeByAbstractID = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeByAbstractID>("TDR_UnSubscribeByAbstractID");
                this.subscribeByAbstractIDS = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSubscribeByAbstractIDS>("TDR_SubscribeByAbstractIDS");
                this.unsubscribeByAbstractIDS = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateUnsubscribeByAbstractIDS>("TDR_UnSubscribeByAbstractIDS");
                this.getFuturesMarketData = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetFuturesMarketData>("TDR_GetFuturesMarketData");
                this.reqFuturesMarketData = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqFuturesMarketData>("TDR_ReqFuturesMarketData");
                this.generateAbstract = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGenerateAbstract>("TDR_GenerateAbstract");
                this.reqDataByAbstractID = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqDataByAbstractID>("TDR_ReqDataByAbstractID");
                this.reqHistoryData = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateReqHistoryData>("TDR_ReqHistoryData");
                this.addTdaUser = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateAddTdaUser>("TDR_AddTdaUser");
                this.delTdaUser = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateDelTdaUser>("TDR_DelTdaUser");
                this.getTdaUser = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateGetTdaUser>("TDR_GetTdaUser");
                this.setProxyServer = this._wrapper.GetUnmanagedFunction<SipMarketApi.DelegateSetProxyServer>("TDR_SetProxyServer");
            }
            catch (Exception ex)
            {
                // Logs the failure with the library name and the exception, then returns normally;
                // the caller gets an object whose delegates from the failing lookup onward are
                // null and has no exception to react to.
                LogHelper.Error(string.Format("加载{0}失败", SipMarketApi.DllName), ex);
            }
        }

        /// <summary>
        /// Maps an exchange code to a service ID by exact, case-sensitive string comparison, tested
        /// in the order written. Traces: SH with isLevel2 false gives ID_SH_FASTDATA, 9; SZ with
        /// false gives ID_SZ_MARKETDATA, 6; SH or SZ with true fall through every test and get
        /// ID_STOCK_MARKETDATA, 4; HK with true still gives 2 because the HK test ignores isLevel2;
        /// lower-case sh, an unknown code or null also give 4.
        /// </summary>
        public static int GetMarketServiceID(string market, bool isLevel2 = false)
        {
            if (market == "HK")
            {
                return SipMarketApi.ID_HK_MARKETDATA;
            }
            // isLevel2 only matters for SH and SZ; every other branch returns the same ID
            // whichever value it has.
            if (market == "SH" && !isLevel2)
            {
                return SipMarketApi.ID_SH_FASTDATA;
            }
            if (market == "SZ" && !isLevel2)
            {
                return SipMarketApi.ID_SZ_MARKETDATA;
            }
            if (market == "SHOP")
            {
                return SipMarketApi.ID_SHOP_MARKETDATA;
            }
            if (market == "SZOP")
            {
                return SipMarketApi.ID_SZOP_MARKETDATA;
            }
            // The four futures exchange codes all map to the single ID 1; which exchange is meant
            // is left to the market string passed alongside it.
            if (market == "CFFEX" || market == "CZCE" || market == "DCE" || market == "SHFE")
            {
                return SipMarketApi.ID_FUTURES_MARKETDATA;
            }
            // Fallback for every other string, including null and codes in the wrong case.
            return SipMarketApi.ID_STOCK_MARKETDATA;
        }

        /// <summary>
        /// Opens the native session, stores its handle in _handle and returns it; zero means
        /// failure or an exception. This class keeps no reference to funData or funError, and the
        /// marshaller hands native code a pointer that stops being valid once the delegate is
        /// garbage-collected, so the caller must keep both delegates referenced for as long as the
        /// session may call them. pParamData and pParamMsg are passed through unchanged. Call
        /// Destroy before calling Create again, because only the most recent handle is stored and
        /// Destroy releases only that one.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int Create(string slibpath, SipMarketApi.ONRECEIVEDATA funData, IntPtr pParamData, SipMarketApi.ONERRORMSG funError, IntPtr pParamMsg, bool bSnapshot, bool bAutoReRss)
        {
            // On .NET Framework, HandleProcessCorruptedStateExceptions is what lets this catch
            // receive corrupted-state exceptions such as an AccessViolationException raised inside
            // native code; without it those end the process instead of being logged. The same
            // attribute pair guards every wrapper method below.
            try
            {
                // Whatever the native call returns is stored, including zero; a zero here leaves
                // every other method in its no-handle state.
                this._handle = this.create(slibpath, funData, pParamData, funError, pParamMsg, bSnapshot, bAutoReRss);
            }
            catch (Exception ex)
            {
                // After an exception _handle keeps whatever it held before the call, which is 0 on
                // a first call.
                LogHelper.Error("Create exception", ex);
            }
            return this._handle;
        }

        /// <summary>
        /// Releases the native session once: after the native destroy returns the handle is zeroed,
        /// so a second Destroy does nothing, and with no session it does nothing at all.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void Destroy()
        {
            try
            {
                if (this._handle != 0)
                {
                    this.destroy(this._handle);
                    // Zeroed only after the native call returns; if destroy throws, the handle
                    // stays nonzero and the next Destroy calls into native code again with it.
                    this._handle = 0;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Destroy exception", ex);
            }
        }

        /// <summary>
        /// Logs in against a server given by address and port, with a second address and port pair
        /// (chInfoIP, nInfoPort) passed in the same call; all strings go out as ANSI through LPStr.
        /// Returns the native result, or -1 when there is no session or the call threw, so a -1
        /// from native code cannot be told apart from those cases.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ConnectByStatic(string chSvrIP, int nSvrPort, string chUserName, string chPassword, string chInfoIP, int nInfoPort, int nLoginMode, int nTimeOutSec)
        {
            try
            {
                // The handle check is the only precondition tested; addresses, ports, login mode
                // and timeout reach native code unchecked.
                if (this._handle != 0)
                {
                    return this.connectByStatic(this._handle, chSvrIP, nSvrPort, chUserName, chPassword, chInfoIP, nInfoPort, nLoginMode, nTimeOutSec);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ConnectByStatic exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// The other way to connect: one address and port plus two integer selectors (nIPType,
        /// nWanType), then credentials, login mode and a timeout in seconds. Returns the native
        /// result, or -1 with no session or after an exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ConnectByDynamic(string chIP, int nPort, int nIPType, int nWanType, string chUserName, string chPassword, int nLoginMode, int nTimeOutSec)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.connectByDynamic(this._handle, chIP, nPort, nIPType, nWanType, chUserName, chPassword, nLoginMode, nTimeOutSec);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ConnectByDynamic exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Returns the native result, or -1 when no session exists or the call threw.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int Disconnect()
        {
            try
            {
                if (this._handle != 0)
                {
                    // The session stays: it can connect again, and Destroy releases it.
                    return this.disconnect(this._handle);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Disconnect exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Reports false in three cases that look the same to the caller: no session, an exception,
        /// or the native call answering false. The native bool is marshalled as a 4-byte value, the
        /// default for a bool return.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool IsConnected()
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.isConnected(this._handle);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("IsConnected exception", ex);
            }
            return false;
        }

        /// <summary>
        /// Subscribes one security, given by market and code, to the feed selected by nServiceId,
        /// with ucMode a byte such as RSS_MODE_NEW or RSS_MODE_INC; GetMarketServiceID gives a
        /// service ID for a market string. Returns the native result, or -1 with no session or
        /// after an exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SubscribeByCode(string chMarket, string chCode, byte ucMode, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.subscribeByCode(this._handle, chMarket, chCode, ucMode, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SubscribeByCode exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Counterpart of SubscribeByCode, taking the same market, code and service ID but no mode.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeByCode(string chMarket, string chCode, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeByCode(this._handle, chMarket, chCode, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeByCode exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Market-level form: only a market string, mode and service ID, with no security code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SubscribeByMarket(string chMarket, byte ucMode, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.subscribeByMarket(this._handle, chMarket, ucMode, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SubscribeByMarket exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Counterpart of SubscribeByMarket, again without a mode.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeByMarket(string chMarket, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeByMarket(this._handle, chMarket, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeByMarket exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// chCodes is a single string carrying the whole group, sent as one ANSI pointer; this
        /// class neither splits nor checks it, so its format is whatever the native export expects.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SubscribeByGroup(string chMarket, string chCodes, byte ucMode, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.subscribeByGroup(this._handle, chMarket, chCodes, ucMode, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SubscribeByGroup exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Counterpart of SubscribeByGroup; pass chCodes in the same format used to subscribe.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeByGroup(string chMarket, string chCodes, int nServiceId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeByGroup(this._handle, chMarket, chCodes, nServiceId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeByGroup exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Takes only the session handle; returns -1 with no session or after an exception,
        /// otherwise the native result.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeAll()
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeAll(this._handle);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeAll exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Passes marketData straight through as a raw pointer, so native code writes into memory
        /// the caller owns: it must be allocated, large enough for what the export writes, and not
        /// freed or moved until the call returns. Nothing here reads the buffer back; the caller
        /// decodes it, for example with Marshal.PtrToStructure.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GetStockMarketL1Data(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getStockMarketL1Data(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetStockMarketDataL1 exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Same contract as GetStockMarketL1Data but bound to the export TDR_GetStockMarketData;
        /// failures are logged as GetStockMarketDataL2, so search logs by that text.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GetStockMarketL2Data(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getStockMarketL2Data(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetStockMarketDataL2 exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Same pointer contract as the Get methods, against the TDR_ReqStockMarketL1Data export;
        /// failures are logged as ReqStockMarketDataL1.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqStockMarketL1Data(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqStockMarketL1Data(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqStockMarketDataL1 exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Bound to TDR_ReqStockMarketData; failures are logged as ReqStockMarketDataL2.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqStockMarketL2Data(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqStockMarketL2Data(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqStockMarketDataL2 exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// pIndexData follows the same rule as the stock buffers: caller-owned memory that native
        /// code writes through during the call.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GetIndexMarketData(string chMarket, string chCode, IntPtr pIndexData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getIndexMarketData(this._handle, chMarket, chCode, pIndexData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetIndexMarketData exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Request counterpart of GetIndexMarketData, with the same buffer rule and the same -1
        /// result on no session or exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqIndexMarketData(string chMarket, string chCode, IntPtr pIndexData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqIndexMarketData(this._handle, chMarket, chCode, pIndexData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqIndexMarketData exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Starts a walk over a market's code table. pos is an opaque cursor whose fields are
        /// private, so callers can only hand back what native code wrote; pcode receives one entry.
        /// Call First once, then Next with the same market and pos until it returns false. False
        /// also means no session or an exception, so an empty table and a failure look the same.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool GetCodeTableFirst(string sMarket, ref SipMarketApi.tPOSMAP pos, ref SipMarketApi.Security_Code pcode)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getCodeTableFirst(this._handle, sMarket, ref pos, ref pcode);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCodeTableFirst exception", ex);
            }
            return false;
        }

        /// <summary>
        /// Advances from the pos left by the previous First or Next call; pos is passed by
        /// reference so native code can move it on.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public bool GetCodeTableNext(string sMarket, ref SipMarketApi.tPOSMAP pos, ref SipMarketApi.Security_Code pcode)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getCodeTableNext(this._handle, sMarket, ref pos, ref pcode);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetCodeTableNext exception", ex);
            }
            return false;
        }

        /// <summary>
        /// Subscribes by a uint id instead of market and code; GenerateAbstract is the method here
        /// that produces such an id from market, code and service ID. uPos is a uint like
        /// UI_RSS_POSSTART and UI_RSS_POSCUR.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SubscribeByAbstractID(uint uId, byte ucMode, uint uPos)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.subscribeByAbstractID(this._handle, uId, ucMode, uPos);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SubscribeByAbstractID exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Counterpart of SubscribeByAbstractID for a single id.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeByAbstractID(uint uId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeByAbstractID(this._handle, uId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeByAbstractID exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Batch form of SubscribeByAbstractID. Each array reaches native code as a bare pointer
        /// and nSize is the only count it receives, so every array must hold at least nSize
        /// entries. The delegate marks ucErrorCode [In], but uint[] and byte[] are blittable and
        /// are pinned rather than copied, so values native code writes into it are visible to the
        /// caller afterwards.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SubscribeByAbstractIDS(uint[] uId, byte[] ucMode, uint[] uPos, byte[] ucErrorCode, int nSize)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.subscribeByAbstractIDS(this._handle, uId, ucMode, uPos, ucErrorCode, nSize);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SubscribeByAbstractIDS exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Batch counterpart: uId is read through its pointer for nSize entries, so it must be at
        /// least that long.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int UnsubscribeByAbstractIDS(uint[] uId, int nSize)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.unsubscribeByAbstractIDS(this._handle, uId, nSize);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("UnsubscribeByAbstractIDS exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Futures data into a caller buffer, with the same pointer rule as the stock methods. The
        /// delegate marks marketData [In] only, but an IntPtr is passed by value either way, so
        /// native writes through it still reach the caller's memory.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GetFuturesMarketData(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getFuturesMarketData(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetFuturesMarketData exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Request counterpart for futures, with the same buffer rule.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqFuturesMarketData(string chMarket, string chCode, IntPtr marketData)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqFuturesMarketData(this._handle, chMarket, chCode, marketData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqFuturesMarketData exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Produces a uint id for a market, code and service ID through ref uId. With no session or
        /// after an exception, uId keeps the value the caller passed in and -1 is returned, so
        /// check the result before using uId.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GenerateAbstract(string sMarket, string sCode, int nServiceId, ref uint uId)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.generateAbstract(this._handle, sMarket, sCode, nServiceId, ref uId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GenerateAbstract exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// pt is a caller buffer and nSize its size; both go to native code unchanged, and nSize is
        /// never compared with the allocation, so the caller must make them agree.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqDataByAbstractID(IntPtr pt, int nSize)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqDataByAbstractID(this._handle, pt, nSize);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqDataByAbstractID exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Requests history for one security and feed from position uPos into the caller buffer pt
        /// of nSize bytes; native code fills pnRecs through ref. Like uId in GenerateAbstract,
        /// pnRecs keeps its input value when -1 comes back for no session or an exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int ReqHistoryData(string sMarket, string sCode, int nServiceId, uint uPos, IntPtr pt, int nSize, ref int pnRecs)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.reqHistoryData(this._handle, sMarket, sCode, nServiceId, uPos, pt, nSize, ref pnRecs);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ReqHistoryData exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// user and pass go out as ANSI strings, one byte per character in the system code page;
        /// characters outside that code page are replaced during marshalling.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int AddTdaUser(uint uDataID, string user, string pass)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.addTdaUser(this._handle, uDataID, user, pass);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("AddTdaUser exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Takes two uint ids; same -1 convention as the other wrappers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int DelTdaUser(uint uDataID, uint uDelUserID)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.delTdaUser(this._handle, uDataID, uDelUserID);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("DelTdaUser exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// uUserID is passed by reference, so the marshaller can replace the caller's array with a
        /// new one on return; read uUserID after the call rather than keeping the array passed in.
        /// How that returned array is sized is set by the SizeParamIndex on DelegateGetTdaUser.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int GetTdaUser(uint uDataID, ref uint[] uUserID, uint uBufSize, ref uint puRetUsers)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.getTdaUser(this._handle, uDataID, ref uUserID, uBufSize, ref puRetUsers);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetTdaUser exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// Like every wrapper here it needs a session, so it can only take effect after Create has
        /// returned a nonzero handle; uType and uPort are plain ints whatever their prefixes
        /// suggest.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public int SetProxyServer(int uType, string sHost, int uPort, string sUser, string sPass)
        {
            try
            {
                if (this._handle != 0)
                {
                    return this.setProxyServer(this._handle, uType, sHost, uPort, sUser, sPass);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("SetProxyServer exception", ex);
            }
            return -1;
        }

        /// <summary>
        /// These private delegate types give the native signatures. [In] alone means the marshaller
        /// copies nothing back for a parameter; values come back only through ref parameters that
        /// also carry [Out], through return values, or through memory behind pointers. LPStr
        /// strings go out as null-terminated ANSI.
        /// </summary>
        private delegate int DelegateAddTdaUser([In] int h, [In] uint uDataID, [In] [MarshalAs(UnmanagedType.LPStr)] string suser, [In] [MarshalAs(UnmanagedType.LPStr)] string spass);

        private delegate int DelegateConnectByDynamic([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chIP, [In] int nPort, [In] int nIPType, [In] int nWanType, [In] [MarshalAs(UnmanagedType.LPStr)] string chUserName, [In] [MarshalAs(UnmanagedType.LPStr)] string chPassword, [In] int nLoginMode, [In] int nTimeOutSec);

        private delegate int DelegateConnectByStatic([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chSvrIP, [In] int nSvrPort, [In] [MarshalAs(UnmanagedType.LPStr)] string chUserName, [In] [MarshalAs(UnmanagedType.LPStr)] string chPassword, [In] [MarshalAs(UnmanagedType.LPStr)] string chInfoIP, [In] int nInfoPort, [In] int nLoginMode, [In] int nTimeOutSec);

        /// <summary>
        /// Both callbacks are marshalled as function pointers to the managed delegates, and the two
        /// bool flags go out as 4-byte values, the default bool marshalling.
        /// </summary>
        private delegate int DelegateCreate([In] [MarshalAs(UnmanagedType.LPStr)] string slibpath, [In] [MarshalAs(UnmanagedType.FunctionPtr)] SipMarketApi.ONRECEIVEDATA funData, [In] IntPtr pParamData, [In] [MarshalAs(UnmanagedType.FunctionPtr)] SipMarketApi.ONERRORMSG funError, [In] IntPtr pParamMsg, [In] bool bSnapshot, [In] bool bAutoReRss);

        private delegate int DelegateDelTdaUser([In] int h, [In] uint uDataID, [In] uint uDelUserID);

        /// <summary>
        /// Returns void, so Destroy has no native result to pass on.
        /// </summary>
        private delegate void DelegateDestroy([In] int handle);

        private delegate int DelegateDisconnect([In] int handle);

        private delegate int DelegateGenerateAbstract([In] int h, [In] [MarshalAs(UnmanagedType.LPStr)] string sMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string sCode, [In] int nServiceId, [In] [Out] ref uint uId);

        /// <summary>
        /// The bool return is 4-byte by default; pos and pcode are [In][Out] ref, so their values
        /// go in and are copied back after the call.
        /// </summary>
        private delegate bool DelegateGetCodeTableFirst([In] int h, [In] [MarshalAs(UnmanagedType.LPStr)] string sMarket, [In] [Out] ref SipMarketApi.tPOSMAP pos, [In] [Out] ref SipMarketApi.Security_Code pcode);

        private delegate bool DelegateGetCodeTableNext([In] int h, [In] [MarshalAs(UnmanagedType.LPStr)] string sMarket, [In] [Out] ref SipMarketApi.tPOSMAP pos, [In] [Out] ref SipMarketApi.Security_Code pcode);

        private delegate int DelegateGetFuturesMarketData([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] IntPtr marketData);

        private delegate int DelegateGetIndexMarketData([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr pIndexData);

        private delegate int DelegateGetStockMarketL1Data([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr marketData);

        private delegate int DelegateGetStockMarketL2Data([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr marketData);

        /// <summary>
        /// SizeParamIndex counts this delegate's parameters from zero (h 0, uDataID 1, uUserID 2,
        /// uBufSize 3, puRetUsers 4), so index 4 names puRetUsers, not uBufSize: the array handed
        /// back is sized by the count native code returns.
        /// </summary>
        private delegate int DelegateGetTdaUser([In] int h, [In] uint uDataID, [In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] ref uint[] uUserID, [In] uint uBufSize, [In] [Out] ref uint puRetUsers);

        private delegate bool DelegateIsConnected([In] int handle);

        /// <summary>
        /// pt is [In][Out] but an IntPtr value is passed either way; the attributes do not change
        /// what native code can write through it.
        /// </summary>
        private delegate int DelegateReqDataByAbstractID([In] int h, [In] [Out] IntPtr pt, [In] int nSize);

        private delegate int DelegateReqFuturesMarketData([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr marketData);

        private delegate int DelegateReqHistoryData([In] int h, [In] [MarshalAs(UnmanagedType.LPStr)] string sMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string sCode, [In] int nServiceId, [In] uint uPos, [In] [Out] IntPtr pt, [In] int nSize, [In] [Out] ref int pnRecs);

        private delegate int DelegateReqIndexMarketData([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr pIndexData);

        private delegate int DelegateReqStockMarketL1Data([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr marketData);

        private delegate int DelegateReqStockMarketL2Data([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] [Out] IntPtr marketData);

        private delegate int DelegateSetProxyServer([In] int h, [In] int uType, [In] [MarshalAs(UnmanagedType.LPStr)] string sHost, [In] int uPort, [In] [MarshalAs(UnmanagedType.LPStr)] string sUser, [In] [MarshalAs(UnmanagedType.LPStr)] string sPass);

        private delegate int DelegateSubscribeByAbstractID([In] int h, [In] uint uId, [In] byte ucMode, [In] uint uPos);

        /// <summary>
        /// The arrays carry SizeConst 32, but native code receives only pointers plus nSize; ucMode
        /// has no MarshalAs and marshals as a default byte array pointer.
        /// </summary>
        private delegate int DelegateSubscribeByAbstractIDS([In] int h, [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 32, ArraySubType = UnmanagedType.U4)] uint[] uId, [In] byte[] ucMode, [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 32, ArraySubType = UnmanagedType.U4)] uint[] uPos, [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)] byte[] ucErrorCode, [In] int nSize);

        private delegate int DelegateSubscribeByCode([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] byte ucMode, [In] int nServiceId);

        private delegate int DelegateSubscribeByGroup([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCodes, [In] byte ucMode, [In] int nServiceId);

        private delegate int DelegateSubscribeByMarket([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] byte ucMode, [In] int nServiceId);

        private delegate int DelegateUnsubscribeAll([In] int handle);

        private delegate int DelegateUnsubscribeByAbstractID([In] int h, [In] uint uId);

        /// <summary>
        /// Same SizeConst 32 declaration as the batch subscribe; only the uId pointer and nSize
        /// reach native code.
        /// </summary>
        private delegate int DelegateUnsubscribeByAbstractIDS([In] int h, [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 32, ArraySubType = UnmanagedType.U4)] uint[] uId, [In] int nSize);

        private delegate int DelegateUnsubscribeByCode([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCode, [In] int nServiceId);

        private delegate int DelegateUnsubscribeByGroup([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] [MarshalAs(UnmanagedType.LPStr)] string chCodes, [In] int nServiceId);

        private delegate int DelegateUnsubscribeByMarket([In] int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string chMarket, [In] int nServiceId);

        /// <summary>
        /// Layout packed to 1 byte, so fields sit back to back with no padding: each ByValTStr
        /// takes exactly SizeConst bytes, each char one byte under CharSet.Ansi, and a long right
        /// after a string starts wherever the string ends. Example: szStkCode 6 plus szISIN 12 puts
        /// uUpdateTime at byte 18. Reordering, resizing or retyping any field moves every field
        /// after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SH_BaseInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string szStkCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string szISIN;

            public uint uUpdateTime;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szStkNameZN;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string szStkNameEn;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string szUnderlyingCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string szMktClass;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string szStkClass;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string szStkSubClass;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string szCurrency;

            /// <summary>
            /// i64FaceValue starts at byte 62: 18 + 4 + 8 + 10 + 6 + 4 + 6 + 3 + 3.
            /// </summary>
            public long i64FaceValue;

            public long i64MatchQty;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string szLastDate;

            public uint uListingData;
			public uint uProductSETId;

            public long i64BuyNumUnit;

            public long i64SellNumUnit;

            public long i64DecalaredLowestNum;

            public long i64DecalaredHightestNum;

            public long i64PreClosePrice;

            public long i64PriceLevel;

            /// <summary>
            /// cPriceLimitsType occupies byte 149 alone, so i64UpLimitsPrice follows at byte 150
            /// with no alignment gap.
            /// </summary>
            public char cPriceLimitsType;

            public long i64UpLimitsPrice;

            public long i64LowerLimitPrice;

            public long i64DividendRatio;

            public long i64DividendAmount;

            public char cFinaSubjectFlag;

            public char cMarginSubjectFlag;

            /// <summary>
            /// Last field, ending at byte 204, the full size of the struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szProdStatusFlag;
        }

        /// <summary>
        /// Two uint header fields fill bytes 0 to 8 and sData follows from byte 8, for 8194 bytes
        /// in all; usLen is a uint, 4 bytes, whatever its prefix suggests.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct HistoryData
        {
            public uint usLen;

            public uint uPos;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8186)]
            public char[] sData;
        }


        /// <summary>
        /// uId and nErr fill bytes 0 to 8 and sData the next 8176, so uRes1 is at 8184, uRes2 at
        /// 8188, sMarket at 8192 and sCode at 8200, for 8228 bytes in all. The AbstractData_
        /// structs below keep the same uId and nErr head and put a typed record at byte 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AbstractData
        {
            public uint uId;

            public int nErr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8176)]
            public char[] sData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] uRes1;

            public uint uRes2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sMarket;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;
        }
        /// <summary>
        /// Level-2 quote, 276 bytes when each char counts as one byte: seven 4-byte fields reach
        /// byte 28, the four ten-entry uint arrays fill 28 to 188, and iVolume starts at 192 after
        /// nNumTrades. Each ByValArray must hold exactly SizeConst elements when a managed instance
        /// is marshalled back to native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Stock_MarketDataL2
        {
            public int nTime;

            public int nStatus;

            public uint nPreClose;

            public uint nOpen;

            public uint nHigh;

            public uint nLow;

            public uint nMatch;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] nAskPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] nAskVol;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] nBidPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] nBidVol;

            public uint nNumTrades;

            public long iVolume;

            public long iTurnover;

            public long nTotalBidVol;

            public long nTotalAskVol;

            public uint nWeightedAvgBidPrice;

            public uint nWeightedAvgAskPrice;

            public int nIOPV;

            public int nYieldToMaturity;

            public uint nHighLimited;

            public uint nLowLimited;

            /// <summary>
            /// sPrefix starts at byte 248, and sTradingPhraseCode further down at 264.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] sPrefix;

            public int nSyl1;

            public int nSyl2;

            public int nSD2;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] sTradingPhraseCode;

            public int nPreIOPV;
        }

        /// <summary>
        /// One code-table entry of 64 bytes: two 4-byte ints, then sCode and sName at 28 bytes
        /// each, starting at bytes 8 and 36.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Security_Code
        {
            public int uKey;

            public int ucRes1;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sName;
        }

        /// <summary>
        /// Opaque 8-byte cursor for the code-table walk: both fields are private and nothing here
        /// sets them, so a caller can only create a zeroed one or pass back what native code wrote.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct tPOSMAP
        {
            private uint npos;

            private uint nlist;
        }

        /// <summary>
        /// Error callback type passed to Create as funError; pUserParam has the same IntPtr type as
        /// Create's pParamMsg, and the three numeric arguments reach the handler as plain values
        /// with no interpretation here.
        /// </summary>
        public delegate void ONERRORMSG(IntPtr pUserParam, int nError, int nErrSource, uint uData);

        /// <summary>
        /// Data callback type passed to Create as funData. sCode and sName arrive as strings,
        /// marshalled as ANSI by default for delegates, while the payload arrives as pData and
        /// nLen: a raw pointer the marshaller does not copy, plus its length, so a handler reads it
        /// with Marshal.Copy or Marshal.PtrToStructure. nServiceId has the same int type as the ID_
        /// constants.
        /// </summary>
        public delegate void ONRECEIVEDATA(IntPtr pUserParam, int nDate, int nMarketId, string sCode, string sName, int nServiceId, IntPtr pData, int nLen);

        /// <summary>
        /// Bar record of 68 bytes: seven 4-byte fields from 0 to 28, four longs from 28 to 60, then
        /// nTurnoverRate and nValIncrease. Prices here are signed int, unlike the uint prices in
        /// the stock quote structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Stock_KData
        {
            public uint nDate;

            public int nTime;

            public int nPreClose;

            public int nOpen;

            public int nHigh;

            public int nLow;

            public int nClose;

            public long iVolume;

            public long iValTotal;

            public long iTotalVolume;

            public long iTotalTurnOver;

            public int nTurnoverRate;

            public int nValIncrease;
        }

        /// <summary>
        /// An 8-byte header, one Stock_KData at bytes 8 to 76, then sData from 76; 8196 bytes in
        /// total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct HistoryData_KData
        {
            public uint usLen;

            public uint uPos;

            public SipMarketApi.Stock_KData kData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8120)]
            public char[] sData;
        }

        /// <summary>
        /// Level-1 quote of 152 bytes: the same first seven fields as Stock_MarketDataL2, but
        /// five-entry arrays from 28 to 108, so every later offset differs from level 2; nNumTrades
        /// is at 108 here against 188 there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Stock_MarketDataL1
        {
            public int nTime;

            public int nStatus;

            public uint nPreClose;

            public uint nOpen;

            public uint nHigh;

            public uint nLow;

            public uint nMatch;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nAskPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nAskVol;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nBidPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nBidVol;

            public uint nNumTrades;

            public long iVolume;

            public long iTurnover;

            public uint nHighLimited;

            public uint nLowLimited;

            /// <summary>
            /// sTradingPhraseCode starts at byte 136 here, against 264 in Stock_MarketDataL2.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] sTradingPhraseCode;

            public int nPreIOPV;

            public int nIOPV;
        }


        /// <summary>
        /// An 8-byte header, one Stock_MarketDataL1 at bytes 8 to 160, then sData from 160; 7946
        /// bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct HistoryData_Stock
        {
            public uint usLen;

            public uint uPos;

            public SipMarketApi.Stock_MarketDataL1 marketData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7786)]
            public char[] sData;
        }

        /// <summary>
        /// Futures quote of 168 bytes: iPreOpenInterest follows two ints at byte 8, prices from
        /// nPreClose to nMatch occupy 16 to 40, totals and limits run to 80, the two deltas to 88,
        /// and the four five-entry arrays fill 88 to 168.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Futures_MarketData
        {
            public int nTime;

            public int nStatus;

            public long iPreOpenInterest;

            public uint nPreClose;

            public uint nPreSettlePrice;

            public uint nOpen;

            public uint nHigh;

            public uint nLow;

            public uint nMatch;

            public long iVolume;

            public long iTurnover;

            public long iOpenInterest;

            public uint nClose;

            public uint nSettlePrice;

            public uint nHighLimited;

            public uint nLowLimited;

            public int nPreDelta;

            public int nCurrDelta;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nAskPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nAskVol;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nBidPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] nBidVol;
        }


        /// <summary>
        /// Trade record of 52 bytes: four ints from 0 to 16, four longs from 16 to 48, the one-byte
        /// cTradeBSflag at 48 and three bytes of sRes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SH_StockStepTrade
        {
            public int nTradeIndex;

            public int nTradeChannel;

            public int nTradeTime;

            public int nTradePrice;

            public long iTradeQty;

            public long iTradeMoney;

            public long iTradeBuyNo;

            public long iTradeSellNo;

            public char cTradeBSflag;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] sRes;
        }

        /// <summary>
        /// Index snapshot of 40 bytes: five ints, two longs at 20 and 28, then nPreCloseIndex at
        /// 36.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Stock_IndexData
        {
            public int nTime;

            public int nOpenIndex;

            public int nHighIndex;

            public int nLowIndex;

            public int nLastIndex;

            public long iTotalVolume;

            public long iTurnover;

            public int nPreCloseIndex;
        }


        /// <summary>
        /// Packing matters most here: i64ApplSeqNum begins at byte 2, straight after the 2-byte
        /// usChannelNo, where default alignment would put it at 8. The record is 66 bytes, ending
        /// with i64TransactTime at 58.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SZ_StockStepTrade
        {
            public ushort usChannelNo;

            public long i64ApplSeqNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] sMDStreamID;

            public long i64BidApplSeqNum;

            public long i64OfferApplSeqNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] sSecurityID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] sSecurityIDSource;

            public long i64LastPx;

            public long i64LastQty;

            public char cExecType;

            public long i64TransactTime;
        }

        /// <summary>
        /// Security reference layout. The seven leading strings take 116 bytes, and one-byte chars
        /// and 2-byte ushorts keep later fields off natural alignment, e.g. i64QtyUnit at 126 and
        /// i64PrevClosePx at 135. optionParams is embedded inline, not as a pointer, at byte 236,
        /// making the struct 295 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SZ_BaseInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sSecurityID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string sSecurityIDSource;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string sSymbol;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string sEnglishName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string sISIN;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sUnderlyingSecurityID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string sUnderlyingSecurityIDSource;

            public int uListDate;

            public ushort usSecurityType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string sCurrency;

            public long i64QtyUnit;

            public char cDayTrading;

            public long i64PrevClosePx;

            /// <summary>
            /// Twenty ushorts, 40 bytes, from byte 143 to 183.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public ushort[] usSecurityStatus;

            public long i64OutstandingShare;

            public long i64PublicFloatShareQuantity;

            public long i64ParValue;

            public char cGageFlag;

            public int nGageRatio;

            public char cCrdBuyUnderlying;

            public char cCrdSellUnderlying;

            public int nPriceCheckMode;

            public char cPledgeFlag;

            public long i64ContractMultiplier;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sRegularShare;

            public char cQualificationFlag;


            public T_OptionParams optionParams;
        }


        /// <summary>
        /// Option parameters of 59 bytes, embedded at the end of SZ_BaseInfo; usListType sits at
        /// byte 1 after the one-byte cCallOrPut.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct T_OptionParams
        {
            public char cCallOrPut;

            public ushort usListType;

            public int nDeliveryDay;

            public int nDeliveryMonth;

            public char cDeliveryType;

            public int nExerciseBeginDate;

            public int nExerciseEndDate;

            public long i64ExercisePrice;

            public char cExerciseType;

            public int nLastTradeDay;

            public ushort usAdjustTimes;

            public long i64ContractUnit;

            public long i64PrevClearingPrice;

            public long i64ContractPosition;
        }

        /// <summary>
        /// Derivative parameters of 125 bytes: the per-field counts in the trailing notes add up to
        /// 12 for the two strings, 104 for the thirteen longs, 8 for the two ints and 1 for
        /// cMarketMakerFlag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct T_DerivativeParams
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sSecurityID;//8

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string sSecurityIDSource;//4

            public long i64BuyQtyUpperLimit;//8

            public long i64SellQtyUpperLimit;//8

            public long i64MarketOrderBuyQtyUpperLimit;//8

            public long i64MarketOrderSellQtyUpperLimit;//8

            public long i64QuoteOrderBuyQtyUpperLimit;//8

            public long i64QuoteOrderSellQtyUpperLimit;//8

            public long i64BuyQtyUnit;//8

            public long i64SellQtyUnit;//8

            public long i64PriceTick;//8

            public long i64PriceUpperLimit;//8

            public long i64PriceLowerLimit;//8

            public long i64LastSellMargin;//8

            public long i64SellMargin;//8

            public int nMarginRatioParam1;//4

            public int nMarginRatioParam2;//4

            public char cMarketMakerFlag;//1
        }


        /// <summary>
        /// tBase takes bytes 0 to 295 and tDeParmas 295 to 420, so the struct is 420 bytes;
        /// tDeParmas is the field name callers must use as spelled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SZOP_BaseInfo
        {
            public SipMarketApi.SZ_BaseInfo tBase;

            public SipMarketApi.T_DerivativeParams tDeParmas;
        }


        /// <summary>
        /// Same uId and nErr head as AbstractData, then a SHOP_BaseInfo of 207 bytes at byte 8 and
        /// 7977 bytes of sData, so uRes1 begins at byte 8192, sMarket at 8200 and sCode at 8208.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AbstractData_OptionBaseInfo
        {
            public uint uId;

            public int nErr;

            public SipMarketApi.SHOP_BaseInfo OptionBaseInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7977)]
            public char[] sData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] uRes1;

            public uint uRes2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sMarket;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;
        }

        /// <summary>
        /// Same head, with a SZOP_BaseInfo of 420 bytes at byte 8 and 7977 bytes of sData after it,
        /// so uRes1 begins at byte 8405.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AbstractData_SZOptionBaseInfo
        {
            public uint uId;

            public int nErr;

            public SipMarketApi.SZOP_BaseInfo OptionBaseInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7977)]
            public char[] sData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] uRes1;

            public uint uRes2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sMarket;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;
        }

        /// <summary>
        /// Same head with a SHOP_MarketData at byte 8; its 257 bytes plus 7919 of sData equal the
        /// 8176 of AbstractData.sData, so uRes1, uRes2, sMarket and sCode land at the same offsets
        /// as in AbstractData: 8184, 8188, 8192 and 8200.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AbstractData_OptionMarketData
        {
            public uint uId;

            public int nErr;

            public SipMarketApi.SHOP_MarketData OptionMarketData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7919)]
            public char[] sData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] uRes1;

            public uint uRes2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sMarket;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;
        }

        /// <summary>
        /// Same head with a SZOP_MarketData at byte 8; that record is 309 bytes, so with 7919 bytes
        /// of sData uRes1 begins at byte 8236.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct AbstractData_SZOptionMarketData
        {
            public uint uId;

            public int nErr;

            public SipMarketApi.SZOP_MarketData OptionMarketData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7919)]
            public char[] sData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] uRes1;

            public uint uRes2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sMarket;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
            public string sCode;
        }

        /// <summary>
        /// Option quote layout of 309 bytes with no padding: nTime, the 2-byte usChannelNo and
        /// three char arrays bring sTradingPhaseCode to byte 21, and the twelve longs run from 29
        /// to 125.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SZOP_MarketData
        {
            public int nTime;

            public ushort usChannelNo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] sMDStreamID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] sSecrityID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] sSecurityIDSource;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string sTradingPhaseCode;

            public long i64PrevClosePx;

            public long i64NumTrades;

            public long i64TotalVolumeTrade;

            public long i64TotalValueTrade;

            public long i64LastPrice;

            public long i64OpenPrice;

            public long i64HighPrice;

            public long i64LowPrice;

            public long i64BuyAvgPrice;

            public long i64BuyVolumeTrade;

            public long i64SellAvgPrice;

            public long i64SellVolumeTrade;

            /// <summary>
            /// Whatever the i64 prefix suggests, these four arrays are uint, 4 bytes per entry: ten
            /// entries each, 40 bytes per array, together from byte 125 to 285.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] i64OfferPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] i64OfferQty;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] i64BidPrice;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public uint[] i64BidQty;

            public long i64PriceUpperLimit;

            public long i64PriceLowerLimit;

            public long i64ContractPosition;
        }

        /// <summary>
        /// Option reference layout of 207 bytes. Dates are 9-byte ANSI strings, not integers, and
        /// one-byte fields such as OptionType and CallOrPut leave the uint fields after them
        /// unaligned; e.g. ContractMultiplierUnit starts at byte 71.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SHOP_BaseInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string SecurityID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 19)]
            public string ContractID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
            public string ContractSymbol;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string UnderlyingSecurityID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string UnderlyingSymbol;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
            public string UnderlyingType;

            public byte OptionType;

            public byte CallOrPut;

            public uint ContractMultiplierUnit;

            public uint ExercisePrice;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string StartDate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string EndDate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExerciseDate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string DeliveryDate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExpireDate;

            public byte UpdateVersion;

            public long TotalLongPosition;

            public uint SecurityClosePx;

            public uint SettlPrice;

            public uint UnderlyingClosePx;

            public byte PriceLimitType;

            public uint DailyPriceUpLimit;

            public uint DailyPriceDownLimit;

            public uint MarginUnit;

            public int MarginRatioParam1;

            public int MarginRatioParam2;

            public uint RoundLot;

            public uint LmtOrdMinFloor;

            public uint LmtBuyOrdMaxFloor;

            public uint LmtSellOrdMaxFloor;

            public uint MktOrdMinFloor;

            public uint MktBuyOrdMaxFloor;

            public uint MktSellOrdMaxFloor;

            public uint TickSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string SecurityStatusFlag;
        }

        /// <summary>
        /// Option quote of 257 bytes: DataTimeStamp, nine longs from 4 to 76, the four five-entry
        /// long arrays from 76 to 236, two totals to 252, then the 5-byte TradingPhaseCode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SHOP_MarketData
        {
            public int DataTimeStamp;

            public long PreSettlPrice;

            public long SettlPrice;

            public long OpenPx;

            public long HighPx;

            public long LowPx;

            public long LastPx;

            public long AuctionPrice;

            public long AuctionQty;

            public long TotalLongPosition;

            /// <summary>
            /// Each of the four arrays holds five longs, 40 bytes, so a managed instance must carry
            /// exactly five entries per array to be marshalled back.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public long[] BidSize;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public long[] BidPx;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public long[] OfferSize;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public long[] OfferPx;

            public long TotalVolumeTrade;

            public long TotalValueTrade;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
            public string TradingPhaseCode;
        }

        /// <summary>
        /// Packet with a 16-byte header (2 + 1 + 1 + 4 + 8), one Stock_HKMarketData of 296 bytes at
        /// byte 16, and 7856 bytes of pdata from byte 312, for 8168 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct PomdPacket
        {
            public ushort usPkgSize;

            /// <summary>
            /// char under CharSet.Ansi is one byte, so ucMsgCout and ucFiller1 together keep
            /// uSeqNum at byte 4.
            /// </summary>
            public char ucMsgCout;

            public char ucFiller1;

            public uint uSeqNum;

            public long ulSendTime;

            public SipMarketApi.Stock_HKMarketData MarketData;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7856)]
            public char[] pdata;
        }

        /// <summary>
        /// HK quote of 296 bytes: usMsgSize, usMsgType and uSecurityCode fill 0 to 8, ltime 8 to
        /// 16, then prices and totals run to byte 56, where the four depth arrays begin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct Stock_HKMarketData
        {
            public ushort usMsgSize;

            public ushort usMsgType;

            public uint uSecurityCode;

            public long ltime;

            public int iPrelosePrice;

            public int iPrice;

            public ulong ulSharesTraded;

            public long lTurnover;

            public int iHighPrice;

            public int iLowPrice;

            public int iLastPrice;

            public int iVWAP;

            /// <summary>
            /// Price arrays are int, 4 bytes per entry, and quantity arrays ulong, 8 bytes, so the
            /// four ten-entry arrays take 40, 80, 40 and 80 bytes, from 56 to 96, 176, 216 and 296.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public int[] iPrice_b;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ulong[] uQuantity_b;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public int[] iPrice_s;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ulong[] uQuantity_s;
        }
    }
}
