/*
 * Loads a native trading library once, binds six of its exported functions to private delegate
 * types, and exposes static wrappers that forward each call and turn any thrown exception into a
 * logged error plus a failure code. A caller gets a connection handle from ConnectServer, passes
 * it to DoTrade or DoTradeWithFixedParameter, and releases it with DisconnectServer. The delegate
 * fields are the only shared state and are assigned only during type initialization. If loading
 * fails, the unbound fields stay null, so calling a wrapper throws inside its try block and
 * returns that wrapper's failure code.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using Quant.Core;

namespace Quant.UnifiedApi
{
	public static class TradeService
	{
		/// <summary>
		/// Each delegate mirrors one native export; every StringBuilder is a buffer the caller
		/// allocates, with its capacity passed in the size argument that follows it.
		/// </summary>
		private delegate int DelegateConnectGateway(StringBuilder szRetErrMsg, int nRetErrMsgSize, string szAddress, int nPort, string szUserName, string szPassword, int nTimeout = 60);

		/// <summary>
		/// The handle is passed by ref so the native side can write the new connection handle back
		/// to the caller.
		/// </summary>
		private delegate int DelegateConnectServer(ref IntPtr m_hKCBPHandle, StringBuilder szRetErrMsg, int nRetErrMsgSize, string szAddress, int nPort, string szUserName, string szPassword, string szRequestQueue = "req_zb", string szAnswerQueue = "ans_zb", int nProtocal = 0, int nTimeout = 60, string szProxy = "", int bUseSSL = 0);

		private delegate int DelegateDisconnectServer(IntPtr m_hKCBPHandle, bool bFreeMem = true);

		private delegate int DelegateDoTrade(IntPtr m_hKCBPHandle, string szFuncID, string szParameter, StringBuilder szRetMsg, int nRetMsgSize, string szLoginOrgid = "", string szLoginAccount = "");

		private delegate int DelegateDoTradeWithFixedParameter(IntPtr m_hKCBPHandle, string szFuncID, string szFixedParameter, string szParameter, StringBuilder szRetMsg, int nRetMsgSize);

		private delegate int DelegateEncodePassword(StringBuilder szEncodedPassword, int nEncodedPasswordSize, string szSourcePassword);

		public const string DllName = "TradeApi.dll";

		/// <summary>
		/// Stays null when the library cannot be loaded.
		/// </summary>
		private static LibraryWrapper _api;

		private static DelegateConnectGateway connectGateway;

		private static DelegateConnectServer connectServer;

		private static DelegateDisconnectServer disconnectServer;

		private static DelegateDoTrade doTrade;

		private static DelegateDoTradeWithFixedParameter doTradeWithFixedParameter;

		private static DelegateEncodePassword encodePassword;

		static TradeService()
		{
			if (_api != null)
			{
				return;
			}
			try
			{
				// A failure here or in any later lookup skips the remaining bindings, while fields
				// already bound keep their delegates.
				_api = new LibraryWrapper(DllName);
				connectGateway = _api.GetUnmanagedFunction<DelegateConnectGateway>("Stock_ConnectGateway");
				connectServer = _api.GetUnmanagedFunction<DelegateConnectServer>("Stock_ConnectServer");
				disconnectServer = _api.GetUnmanagedFunction<DelegateDisconnectServer>("Stock_DisconnectServer");
				doTrade = _api.GetUnmanagedFunction<DelegateDoTrade>("Stock_DoTrade");
				doTradeWithFixedParameter = _api.GetUnmanagedFunction<DelegateDoTradeWithFixedParameter>("Stock_DoTradeWithFixedParameter");
				encodePassword = _api.GetUnmanagedFunction<DelegateEncodePassword>("Stock_EncodePassword");
			}
			catch (Exception ex)
			{
				// The failure is only logged, so the type still initializes and later wrapper
				// calls fail inside their own try blocks.
				LogHelper.Error("加载TradeApi.dll失败", ex);
			}
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets these catch blocks receive corrupted-state
		/// exceptions such as access violations from native code, which .NET Framework would
		/// otherwise let pass.
		/// </summary>
		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static int ConnectGateway(StringBuilder errorMsg, int msgSize, string address, int port, string username, string secret, int timeout = 60)
		{
			try
			{
				return connectGateway(errorMsg, msgSize, address, port, username, secret, timeout);
			}
			catch (Exception ex)
			{
				LogHelper.Error("ConnectGateway exception", ex);
			}
			// -1 marks a managed exception, while any other value comes straight from the native
			// function.
			return -1;
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static int ConnectServer(ref IntPtr handle, StringBuilder errorMsg, int msgSize, string address, int port, string username, string secret, string requestQueue = "req_zb", string answerQueue = "ans_zb", int protocal = 0, int timeout = 60, string proxy = "", bool useSsl = false)
		{
			try
			{
				// The native export takes an int flag, so true becomes 1 and false becomes 0.
				return connectServer(ref handle, errorMsg, msgSize, address, port, username, secret, requestQueue, answerQueue, protocal, timeout, proxy, useSsl ? 1 : 0);
			}
			catch (Exception ex)
			{
				LogHelper.Error("ConnectServer exception", ex);
			}
			return -1;
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static void DisconnectServer(IntPtr handle, bool freeMem = true)
		{
			// A zero handle means there is no connection, so the native call is skipped and
			// nothing happens.
			if (handle != IntPtr.Zero)
			{
				try
				{
					disconnectServer(handle, freeMem);
				}
				catch (Exception ex)
				{
					LogHelper.Error("DisconnectServer exception", ex);
				}
			}
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static int DoTrade(IntPtr handle, string funcID, string parameter, StringBuilder retMsg, int msgSize, string loginOrgid = "", string loginAccount = "")
		{
			try
			{
				return doTrade(handle, funcID, parameter, retMsg, msgSize, loginOrgid, loginAccount);
			}
			catch (AccessViolationException ex)
			{
				LogHelper.Error("DoTrade AccessViolationException", ex);
				// -2 separates a native memory fault from other exceptions, which return -1.
				return -2;
			}
			catch (Exception ex)
			{
				LogHelper.Error("DoTrade exception", ex);
			}
			return -1;
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static int DoTradeWithFixedParameter(IntPtr handle, string funcID, string fixedParameter, string parameter, StringBuilder retMsg, int msgSize)
		{
			try
			{
				return doTradeWithFixedParameter(handle, funcID, fixedParameter, parameter, retMsg, msgSize);
			}
			catch (AccessViolationException ex)
			{
				LogHelper.Error("DoTradeWithFixedParameter AccessViolationException", ex);
				// The same codes as DoTrade apply: -2 for an access violation and -1 for any other
				// exception.
				return -2;
			}
			catch (Exception ex)
			{
				LogHelper.Error("DoTradeWithFixedParameter exception", ex);
			}
			return -1;
		}

		[SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public static int EncodePassword(StringBuilder encodedPassword, int size, string password)
		{
			try
			{
				return encodePassword(encodedPassword, size, password);
			}
			catch (Exception ex)
			{
				LogHelper.Error("EncodePassword exception", ex);
				// Failure returns 0 here, unlike the -1 the other wrappers return.
				return 0;
			}
		}
	}
}
