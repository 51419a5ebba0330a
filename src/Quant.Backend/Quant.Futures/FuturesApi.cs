/*
 * Sends futures requests through a native trade service and routes the replies back to callers by
 * a numeric target ID. Each request takes a fresh ID from GetTargetID and puts it into a
 * comma-separated "key:value" parameter string. DoTrade registers the caller's callback under that
 * ID before it calls TradeService. Replies arrive later: AddCache gathers row objects into a
 * per-ID DataTable and fires the callback on the last row, while RaiseError fires it with a
 * FuturesError; both then drop the ID's entries. The three QueryArbitrage methods instead call
 * StockApi.DoTrade synchronously and return a table or null.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using Quant.UnifiedApi;
using Quant.Services;
using System.Linq;
using Quant.Core;
using Quant.Common.Models;
using Quant.Common;
using System.Threading;

namespace Quant.Futures
{
	public class FuturesApi
	{
		/// <summary>
		/// Per-target-ID tables that AddCache fills row by row until the last row arrives;
		/// RemoveCache deletes them after delivery or error.
		/// </summary>
		public static Dictionary<int, DataTable> CacheDict = new Dictionary<int, DataTable>();
		/// <summary>
		/// Callbacks waiting for a reply, keyed by the same target ID the request string carries;
		/// DoTrade adds them, AddCache and RaiseError invoke them, RemoveCache drops them.
		/// </summary>
		public static Dictionary<int, FuturesApi.DataReceived> CallbackDict = new Dictionary<int, DataReceived>();

		/// <summary>
		/// error is null when AddCache delivers data; result is null when RaiseError delivers an
		/// error.
		/// </summary>
		public delegate void DataReceived(DataTable result, FuturesError error = null);

		/// <summary>
		/// Receives an empty string when login succeeded, otherwise the reply's error message.
		/// </summary>
		public delegate void LoginCallback(string error);

		/// <summary>
		/// Set false before each native call, and true when the call fails, when an error reply
		/// arrives, or when AddCache receives the last row.
		/// </summary>
		public static bool IsCallCompleted
		{
			get;
			set;
		}

		public static bool IsLogined
		{
			get;
			set;
		}

		/// <summary>
		/// Counter behind GetTargetID; it starts at 0, so the first ID issued is 1.
		/// </summary>
		public static int TargetID
		{
			get;
			set;
		}

		/// <summary>
		/// Returns true only when the native call, or its single retry, returns 0, which means the
		/// request was accepted; the data itself comes later through the callback. Returns false
		/// when not logged in, when no connection is available, when the connection lock times out,
		/// or when the native call fails.
		/// </summary>
		public static bool DoTrade(string funcid, string parameter, DataReceived callback, int targetID = 0, int timeout = 10)
		{
			bool result = false;
			// Only "830811" and "830813", the IDs Login and Logout send, may run before IsLogined
			// is true; any other ID returns false here without logging.
			if (!IsLogined && funcid != "830811" && funcid != "830813")
			{
				return result;
			}
			string fundid = AccountManager.Account.FundID;
			ConnectionObject connectionObject = AccountManager.GetConnection(timeout, true);
			if (connectionObject == null)
			{
				LogHelper.Error(string.Format("function {0}, ", funcid) + LocaleHelper.GetString("LAccountNotLogin", fundid));
				return false;
			}
			IntPtr handle = connectionObject.Handle;
			string orgID = AccountManager.Account.OrgID;
			string accountID = AccountManager.Account.FundID;
			int ret = -1;
			// The connection object serves as a lock, so only one native call uses it at a time;
			// timeout is in seconds and becomes milliseconds here, e.g. 10 becomes 10000. If the
			// lock is not taken, nothing is sent and false is returned.
			if (Monitor.TryEnter(connectionObject, timeout * 1000))
			{
				if (LogHelper.IsDebug)
				{
					LogHelper.Debug(string.Format("function {0} started\r\nparameters: {1}", funcid, parameter));
				}
				int capacity = 500;
				StringBuilder stringBuilder = new StringBuilder(capacity);
				FuturesApi.IsCallCompleted = false;
				// Clears the shared error text so that what is read after the call belongs to this
				// call only.
				StockApi.Error("");
				if (callback != null)
				{
					// The callback is registered before the native call so that a reply arriving
					// through AddCache or RaiseError can find it; an older entry under the same ID
					// is removed first, which keeps Add from throwing on a duplicate key.
					if (FuturesApi.CallbackDict.Keys.Contains(targetID))
					{
						FuturesApi.RemoveCache(targetID);
					}
					FuturesApi.CallbackDict.Add(targetID, callback);
				}
				ret = TradeService.DoTrade(handle, funcid, parameter, stringBuilder, capacity, "", "");
				if (ret != 0)
				{
					FuturesApi.IsCallCompleted = true;
					string errorText = stringBuilder.ToString();
					StockApi.Error(errorText);
					LogHelper.Error(string.Format("function {0}, {1}", funcid, errorText));
					if (ret == -2)
					{
						connectionObject.Handle = IntPtr.Zero;
					}
					// When the error text contains this code, the call is repeated once with the
					// account's org ID and fund ID in place of the two empty strings, and the
					// result then follows that retry.
					if (errorText.Contains("ErrCode=2054"))
					{
						ret = TradeService.DoTrade(handle, funcid, parameter, stringBuilder, capacity, orgID, accountID);
						result = ret == 0;
					}
					// A call that still fails drops the registered callback, so no reply is ever
					// dispatched to it.
					if (ret != 0 && callback != null)
					{
						FuturesApi.RemoveCache(targetID);
					}
				}
				else
				{
					result = true;
				}
				if (LogHelper.IsDebug)
				{
					LogHelper.Debug(string.Format("function {0} ended", funcid));
				}
				Monitor.Exit(connectionObject);
			}
			else
			{
				LogHelper.Error(string.Format("function {0} execute timeout {1} seconds", funcid, timeout));
			}
			// The connection is released whether or not the lock was taken.
			AccountManager.ReleaseConnection(connectionObject);
			return result;
		}

		public static bool DoTrade(string funcid, string parameter)
		{
			return DoTrade(funcid, parameter, null, 0, 10);
		}

		/// <summary>
		/// Called once per reply row. The first row for an ID creates a table whose columns are
		/// named after the struct's public fields, e.g. a struct with fields A and B gives columns
		/// A and B, and every row copies the field values by name. When isLastRow is true, the full
		/// table goes to the callback and both entries are then removed, so this class no longer
		/// holds the table it handed over.
		/// </summary>
		public static void AddCache(int targetID, object structObject, bool isLastRow)
		{
			if (!FuturesApi.CacheDict.Keys.Contains(targetID))
			{
				FuturesApi.CacheDict.Add(targetID, new DataTable());
			}
			FieldInfo[] fields = structObject.GetType().GetFields();
			if (FuturesApi.CacheDict[targetID].Columns.Count == 0)
			{
				foreach (FieldInfo fieldInfo in fields)
				{
					FuturesApi.CacheDict[targetID].Columns.Add(fieldInfo.Name);
				}
			}
			DataRow dataRow = FuturesApi.CacheDict[targetID].NewRow();
			foreach (FieldInfo fieldInfo in fields)
			{
				dataRow[fieldInfo.Name] = fieldInfo.GetValue(structObject);
			}
			FuturesApi.CacheDict[targetID].Rows.Add(dataRow);
			FuturesApi.IsCallCompleted = isLastRow;
			if (FuturesApi.IsCallCompleted)
			{
				if (FuturesApi.CallbackDict.Keys.Contains(targetID) && FuturesApi.CallbackDict[targetID] != null)
				{
					FuturesApi.CallbackDict[targetID](FuturesApi.CacheDict[targetID], null);
				}
				FuturesApi.RemoveCache(targetID);
			}
		}

		public static void RemoveCache(int targetID)
		{
			FuturesApi.CacheDict.Remove(targetID);
			FuturesApi.CallbackDict.Remove(targetID);
		}

		/// <summary>
		/// Records the message through StockApi.Error and marks the call complete. It then passes a
		/// FuturesError built from the reply's ID and message to the callback with a null table,
		/// and discards any partial rows.
		/// </summary>
		public static void RaiseError(int targetID, GlobalApi.CThostFtdcRspInfoField rspInfo)
		{
			StockApi.Error(rspInfo.ErrorMsg);
			FuturesApi.IsCallCompleted = true;
			if (FuturesApi.CallbackDict.Keys.Contains(targetID) && FuturesApi.CallbackDict[targetID] != null)
			{
				FuturesError error = new FuturesError
				{
					ErrorID = rspInfo.ErrorID,
					ErrorMsg = rspInfo.ErrorMsg
				};
				FuturesApi.CallbackDict[targetID](null, error);
			}
			FuturesApi.RemoveCache(targetID);
		}

		/// <summary>
		/// The return value only says whether the login request was accepted; the outcome arrives
		/// later through loginCallback once the reply for the new target ID comes back.
		/// </summary>
		public static bool Login(string host, int port, LoginCallback loginCallback, int timeout = 10)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("frontaddress:tcp@//{0}@{1},targetid:{2}", host, port, targetID);
			DataReceived callback = delegate(DataTable result, FuturesError error)
			{
				// A data reply, or an error whose ID is 5003, 5005 or 5006, counts as logged in;
				// any other error leaves IsLogined as it was.
				if (result != null || (error != null && (error.ErrorID == 5003 || error.ErrorID == 5005 || error.ErrorID == 5006)))
				{
					FuturesApi.IsLogined = true;
				}
				if (loginCallback != null)
				{
					loginCallback(FuturesApi.IsLogined ? "" : error.ErrorMsg);
				}
			};
			return FuturesApi.DoTrade("830811", parameter, callback, targetID, timeout);
		}

		/// <summary>
		/// IsLogined is cleared after the logout request whether or not that request succeeded.
		/// </summary>
		public static void Logout()
		{
			FuturesApi.DoTrade("830813", "");
			FuturesApi.IsLogined = false;
		}

		/// <summary>
		/// Pre-increments the shared counter, so IDs run 1, 2, 3 and so on for the life of the
		/// process.
		/// </summary>
		public static int GetTargetID()
		{
			FuturesApi.TargetID++;
			return FuturesApi.TargetID;
		}

		public static bool QueryFund(DataReceived callback)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("targetid:{0}", targetID);
			return FuturesApi.DoTrade("830819", parameter, callback, targetID, 10);
		}

		public static bool QueryPosition(DataReceived callback)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("targetid:{0}", targetID);
			return FuturesApi.DoTrade("830834", parameter, callback, targetID, 10);
		}

		public static bool Order(DataReceived callback, int stparamid, int strategyno, int sttradeno, int substrategyno, int messageid, string investorid, string instrumentid, string direction, decimal limitprice, decimal volumetotaloriginal, string comboffsetflag, string combhedgeflag, decimal minvolume, string orderpricetype, string timecondition, string volumecondition, string contingentcondition, string forceclosereason, int isautosuspend, int userforceclose, int isswaporder, decimal stopprice, string gtddate, string businessunit, int requestid)
		{
			int targetID = FuturesApi.GetTargetID();
			// Keys and argument positions must stay in step: index 0 is targetID and index 25 is
			// requestid, and each value is inserted as string.Format renders it.
			string parameter = string.Format("targetid:{0},stparamid:{1},strategyno:{2},sttradeno:{3},substrategyno:{4},messageid:{5},investorid:{6},instrumentid:{7},direction:{8},limitprice:{9},volumetotaloriginal:{10},comboffsetflag:{11},combhedgeflag:{12},minvolume:{13},orderpricetype:{14},timecondition:{15},volumecondition:{16},contingentcondition:{17},forceclosereason:{18},isautosuspend:{19},userforceclose:{20},isswaporder:{21},stopprice:{22},gtddate:{23},businessunit:{24},requestid:{25}", new object[]
			{
				targetID,
				stparamid,
				strategyno,
				sttradeno,
				substrategyno,
				messageid,
				investorid,
				instrumentid,
				direction,
				limitprice,
				volumetotaloriginal,
				comboffsetflag,
				combhedgeflag,
				minvolume,
				orderpricetype,
				timecondition,
				volumecondition,
				contingentcondition,
				forceclosereason,
				isautosuspend,
				userforceclose,
				isswaporder,
				stopprice,
				gtddate,
				businessunit,
				requestid
			});
			return FuturesApi.DoTrade("830810", parameter, callback, targetID, 10);
		}

		public static bool ArbitrageOrder(DataReceived callback, int strategyno, int substrategyno, int stparamid, string fundid, string msgid, string execinst, string spotmarket, string spotindex, string futurescontract, int triggerdirection, decimal triggervalue, int triggertype, int basketid, string basketname, string futuresbsflag, string futuresoffsetflag, string futureshedgeflag, int futuresbsnum, string futuresorderpricetype, decimal futuresorderprice, int futuresorderpricelevel, int futuresbsfloat, string spotbsflag, int spotbsnum, string spotorderpricetype, decimal spotorderprice, int spotorderpricelevel, int spotbsfloat, string spottradetype, string spotcredittype, string baskettype = "1", string exectype = "StockFutureArbitrage")
		{
			int targetID = FuturesApi.GetTargetID();
			// Unless the caller overrides them, the last two pairs carry baskettype "1" and
			// exectype "StockFutureArbitrage".
			string parameter = string.Format("targetID:{0},strategyno:{1},substrategyno:{2},stparamid:{3},fundid:{4},msgid:{5},execinst:{6},spotmarket:{7},spotindex:{8},futurescontract:{9},triggerdirectiont:{10},triggervalue:{11},triggertype:{12},basketid:{13},basketname:{14},futuresbsflag:{15},futuresoffsetflag:{16},futureshedgeflag:{17},futuresbsnum:{18},futuresorderpricetype:{19},futuresorderprice:{20},futuresorderpricelevel:{21},futuresbsfloat:{22},spotbsflag:{23},spotbsnum:{24},spotorderpricetype:{25},spotorderprice:{26},spotorderpricelevel:{27},spotbsfloat:{28},spottradetype:{29},spotcredittype:{30},baskettype:{31},exectype:{32}", new object[]
			{
				targetID,
				strategyno,
				substrategyno,
				stparamid,
				fundid,
				msgid,
				execinst,
				spotmarket,
				spotindex,
				futurescontract,
				triggerdirection,
				triggervalue,
				triggertype,
				basketid,
				basketname,
				futuresbsflag,
				futuresoffsetflag,
				futureshedgeflag,
				futuresbsnum,
				futuresorderpricetype,
				futuresorderprice,
				futuresorderpricelevel,
				futuresbsfloat,
				spotbsflag,
				spotbsnum,
				spotorderpricetype,
				spotorderprice,
				spotorderpricelevel,
				spotbsfloat,
				spottradetype,
				spotcredittype,
				baskettype,
				exectype
			});
			return FuturesApi.DoTrade("830838", parameter, callback, targetID, 10);
		}

		/// <summary>
		/// Runs synchronously through StockApi.DoTrade and returns the parsed table, or null when
		/// the call fails; a target ID is still drawn and sent, but no callback is registered for
		/// it.
		/// </summary>
		public static DataTable QueryArbitrage(int strategyno, int substrategyno, int sttradeno, int stparamid, string futuresfundid, string spotfundid)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("targetid:{0},strategyno:{1},substrategyno:{2},sttradeno:{3},stparamid:{4},futuresfundid:{5},spotfundid:{6}", new object[]
			{
				targetID,
				strategyno,
				substrategyno,
				sttradeno,
				stparamid,
				futuresfundid,
				spotfundid
			});
			DataResult dataResult = StockApi.DoTrade("830839", parameter, "", 10, false);
			DataTable result;
			if (!dataResult.IsSuccess)
			{
				result = null;
			}
			else
			{
				result = StockApi.GetDataTableFromResult(dataResult.Result);
			}
			return result;
		}

		/// <summary>
		/// Uses the same synchronous pattern as QueryArbitrage but sends only the spot fund ID;
		/// returns null on failure.
		/// </summary>
		public static DataTable QueryArbitrageStockDetail(int strategyno, int substrategyno, int sttradeno, int stparamid, string spotfundid)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("targetid:{0},strategyno:{1},substrategyno:{2},sttradeno:{3},stparamid:{4},spotfundid:{5}", new object[]
			{
				targetID,
				strategyno,
				substrategyno,
				sttradeno,
				stparamid,
				spotfundid
			});
			DataResult dataResult = StockApi.DoTrade("830840", parameter, "", 10, false);
			DataTable result;
			if (!dataResult.IsSuccess)
			{
				result = null;
			}
			else
			{
				result = StockApi.GetDataTableFromResult(dataResult.Result);
			}
			return result;
		}

		/// <summary>
		/// Uses the same synchronous pattern as QueryArbitrage but sends only the futures fund ID;
		/// returns null on failure.
		/// </summary>
		public static DataTable QueryArbitrageFuturesDetail(int strategyno, int substrategyno, int sttradeno, int stparamid, string futuresfundid)
		{
			int targetID = FuturesApi.GetTargetID();
			string parameter = string.Format("targetid:{0},strategyno:{1},substrategyno:{2},sttradeno:{3},stparamid:{4},futuresfundid:{5}", new object[]
			{
				targetID,
				strategyno,
				substrategyno,
				sttradeno,
				stparamid,
				futuresfundid
			});
			DataResult dataResult = StockApi.DoTrade("830841", parameter, "", 10, false);
			DataTable result;
			if (!dataResult.IsSuccess)
			{
				result = null;
			}
			else
			{
				result = StockApi.GetDataTableFromResult(dataResult.Result);
			}
			return result;
		}
	}
}
