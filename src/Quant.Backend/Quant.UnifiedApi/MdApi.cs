/*
 * Wraps a native market-data library: the constructor binds its exported functions to delegates,
 * and the public methods connect, close, and query ticks, K-lines and code information. Every
 * query except GetCodeInfo first checks IsConnected, which only a zero return from Connect sets. A
 * query joins the requested instruments into one "Market.Code" string and calls the native
 * function. That function hands back a pointer to a contiguous array of packed structs plus a
 * count, and the array is walked with Marshal.PtrToStructure. Each record becomes a shared model
 * object, with integer prices scaled by 1/10000 and rounded to a digit count looked up per
 * instrument. Exceptions and nonzero native results never propagate: callers get an empty
 * collection or a default struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Quant.Common.Models;
using System.Collections.ObjectModel;
using Quant.Core;
using System.Collections.Generic;
using System.Linq;
using Quant.Common.Utils;

namespace Quant.UnifiedApi
{
	/// <summary>
	/// 行情接口Api
	/// </summary>
	public class MdApi
	{
		/// <summary>
		/// Library name handed to LibraryWrapper; every exported function below is looked up in
		/// this one module.
		/// </summary>
		private const string DllName = "libmdapi.dll";

		private LibraryWrapper _wrapper;

		/// <summary>
		/// Delegates bound in the constructor to exports of the native library. Binding runs in
		/// order inside one try, so if a lookup fails, that delegate and every one after it stay
		/// null. A later call through a null delegate throws inside the callers' try blocks and
		/// only gets logged.
		/// </summary>
		private DelegateConnect connect;
		private DelegateClose close;
		
		/// <summary>
		/// All four tick exports share one signature, so GetTicks can pick a delegate by StockType
		/// and reuse the same unpacking loop for each.
		/// </summary>
		private DelegateGetTicks getSecurityTicks;
		private DelegateGetTicks getIndexTicks;
		private DelegateGetTicks getFuturesTicks;
		private DelegateGetTicks getOptionsTicks;

		/// <summary>
		/// Same pattern as the tick delegates, but the native side returns the latest n records
		/// instead of a time range; used only by GetLastNTickData.
		/// </summary>
		private DelegateGetLastNTicks getLastSecurityNTicks;
		private DelegateGetLastNTicks getLastIndexNTicks;
		private DelegateGetLastNTicks getLastFuturesNTicks;
		private DelegateGetLastNTicks getLastOptionsNTicks;

		/// <summary>
		/// K-line exports; all three return SecurityKdata arrays and are unpacked by the same loop
		/// and ConvertToKdata.
		/// </summary>
		private DelegateGetSecurityKdata getSecurityKdata;
		private DelegateGetLastSecurityNKdata getLastSecurityNKdata;
		private DelegateGetSecurityNKdataByTime getSecurityNKdataByTime;

		/// <summary>
		/// Returns a pointer to a single CodeInfo rather than an array, so no count is involved.
		/// </summary>
		private DelegateGetCodeInfo getCodeInfo;

		/// <summary>
		/// 是否已经连接至服务器
		/// </summary>
		public bool IsConnected { get; set; }

		/// <summary>
		/// 初始化
		/// </summary>
		public MdApi()
		{
			// A failure to load the library or any export is logged here instead of thrown, so
			// construction always succeeds. Callers only notice the failure when Connect returns
			// false.
			try
			{
				_wrapper = new LibraryWrapper(DllName);
				// Export names must match the native library exactly; a missing name fails this
				// step and every binding after it.
				connect = _wrapper.GetUnmanagedFunction<DelegateConnect>("his_connect");
				close = _wrapper.GetUnmanagedFunction<DelegateClose>("his_close");

				getSecurityTicks = _wrapper.GetUnmanagedFunction<DelegateGetTicks>("get_security_ticks");
				getIndexTicks = _wrapper.GetUnmanagedFunction<DelegateGetTicks>("get_index_ticks");
				getFuturesTicks = _wrapper.GetUnmanagedFunction<DelegateGetTicks>("get_futures_ticks");
				getOptionsTicks = _wrapper.GetUnmanagedFunction<DelegateGetTicks>("get_options_ticks");

				getLastSecurityNTicks = _wrapper.GetUnmanagedFunction<DelegateGetLastNTicks>("get_last_security_nticks");
				getLastIndexNTicks = _wrapper.GetUnmanagedFunction<DelegateGetLastNTicks>("get_last_index_nticks");
				getLastFuturesNTicks = _wrapper.GetUnmanagedFunction<DelegateGetLastNTicks>("get_last_futures_nticks");
				getLastOptionsNTicks = _wrapper.GetUnmanagedFunction<DelegateGetLastNTicks>("get_last_options_nticks");

				getSecurityKdata = _wrapper.GetUnmanagedFunction<DelegateGetSecurityKdata>("get_security_kdata");
				getLastSecurityNKdata = _wrapper.GetUnmanagedFunction<DelegateGetLastSecurityNKdata>("get_last_security_nkdata");
				getSecurityNKdataByTime = _wrapper.GetUnmanagedFunction<DelegateGetSecurityNKdataByTime>("get_security_nkdata_bytime");

				getCodeInfo = _wrapper.GetUnmanagedFunction<DelegateGetCodeInfo>("get_codeinfo");
			}
			catch (Exception ex)
			{
				// After this log the object is still usable as a value, but any unbound delegate
				// makes the matching method return an empty or default result.
				LogHelper.Error(string.Format("加载{0}失败", DllName), ex);
			}
		}

		/// <summary>
		/// 连接至服务器
		/// 返回0表示成功
		/// 返回-1表示网络（socket）连接失败
		/// 返回-2表示连接行情成功，登录失败
		/// 返回-3表示连接行情成功，登录成功
		/// </summary>
		/// <param name="ip">历史行情服务器IP</param>
		/// <param name="port">历史行情服务器端口</param>
		/// <param name="user">历史行情用户名</param>
		/// <param name="pass">历史行情密码</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public bool Connect(string ip, int port, string user, string pass)
		{
			try
			{
				// Only a zero return counts as success. Every other code, including the negative
				// values listed in the summary, leaves IsConnected unchanged rather than forcing
				// it to false.
				int ret = connect(ip, port, user, pass);
				if (ret == 0)
				{
					IsConnected = true;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("连接历史行情服务失败", ex);
			}
			// Returns the flag, not the native code. A failed reconnect after an earlier success
			// still reports true, and an exception from the native call reports whatever the flag
			// already held.
			return IsConnected;
		}

		/// <summary>
		/// 关闭连接
		/// </summary>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public void Close()
		{
			try
			{
				// The guard makes Close a no-op before Connect or when called twice. The flag is
				// cleared only after close returns normally, so if close throws, IsConnected stays
				// true.
				if (IsConnected)
				{
					close();
					IsConnected = false;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("断开历史行情服务失败", ex);
			}
		}

		/// <summary>
		/// 获取指定时间段的历史Tick数据
		/// </summary>
		/// <param name="type">股票类型：沪市、深市</param>
		/// <param name="stocks">股票代码列表</param>
		/// <param name="beginTime">开始日期时间，格式:yyyymmddhhmmss</param>
		/// <param name="endTime">结束日期时间，格式:yyyymmddhhmmss</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public ObservableCollection<ContractTickData> GetTicks(StockType type, IEnumerable<StockInfoItem> stocks, string beginTime, string endTime)
		{
			// The list is created before any checks, so every exit path, including the
			// not-connected and exception cases, returns a non-null collection.
			ObservableCollection<ContractTickData> list = new ObservableCollection<ContractTickData>();
			IntPtr ptr = IntPtr.Zero;
			int count = 0;
			int ret = 0;

			// Without a successful Connect no native call is made, and the caller gets an empty
			// list with nothing logged.
			if (!IsConnected)
			{
				return list;
			}

			try
			{
				// For example, two items with Market X and codes 600000 and 000001 become
				// "X.600000,X.000001".
				string sList = GetCodeList(stocks, ",");
				// Index, futures and options each have their own export and record struct. Any
				// other StockType, including the exchange stock types, falls through to the
				// security branch.
				if (type == StockType.指数)
				{
					ret = getIndexTicks(sList, beginTime, endTime, out ptr, out count);
					if (ret == 0)
					{
						// The stride comes from the marshaled size of the Pack=1 struct. With a
						// 12-byte ANSI symbol, IndexTickData is 12 + 4 + 4×4 + 8 + 8 + 4 = 52
						// bytes, so record i = 2 is read at ptr + 104.
						int size = Marshal.SizeOf(typeof(IndexTickData));
						for (int i = 0; i < count; ++i)
						{
							// PtrToStructure copies each record into a managed struct, converting
							// the fixed-size symbol buffers to strings and the fixed arrays to new
							// managed arrays.
							IndexTickData s = (IndexTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(IndexTickData));
							// Index records default to two decimal places; the other three
							// branches default to three. The stock list can override either
							// through PriceDigits.
							int digits = GetDigits(stocks, s.sSymbol, 2);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else if (type == StockType.期货)
				{
					ret = getFuturesTicks(sList, beginTime, endTime, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(FuturesTickData));
						for (int i = 0; i < count; ++i)
						{
							FuturesTickData s = (FuturesTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(FuturesTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else if (type == StockType.期权)
				{
					ret = getOptionsTicks(sList, beginTime, endTime, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(OptionsTickData));
						for (int i = 0; i < count; ++i)
						{
							OptionsTickData s = (OptionsTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(OptionsTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else
				{
					ret = getSecurityTicks(sList, beginTime, endTime, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(SecurityTickData));
						for (int i = 0; i < count; ++i)
						{
							SecurityTickData s = (SecurityTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(SecurityTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}

				// One shared check covers all four branches. ret keeps its initial 0 if a branch
				// throws before assigning, so exceptions are logged only by the catch below.
				if (ret != 0)
				{
					LogHelper.Error("获取指定时间段的历史Tick数据失败，返回值：" + ret);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetTicks异常", ex);
			}
			// On a nonzero return, count is never read and the list stays empty.
			return list;
		}

		/// <summary>
		/// 获取当日当前时刻最新的N笔Tick数据
		/// </summary>
		/// <param name="type">股票类型：沪市、深市</param>
		/// <param name="stocks">股票代码列表</param>
		/// <param name="n">最新N条</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public ObservableCollection<ContractTickData> GetLastNTickData(StockType type, IEnumerable<StockInfoItem> stocks, int n)
		{
			ObservableCollection<ContractTickData> list = new ObservableCollection<ContractTickData>();
			IntPtr ptr = IntPtr.Zero;
			int count = 0;
			int ret = 0;

			// Same early exit as GetTicks: no connection means an empty list and no native call.
			if (!IsConnected)
			{
				return list;
			}

			try
			{
				string sList = GetCodeList(stocks, ",");
				if (type == StockType.指数)
				{
					// The native side picks the latest n records of the current day; the unpacking
					// below mirrors GetTicks record for record.
					ret = getLastIndexNTicks(sList, n, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(IndexTickData));
						for (int i = 0; i < count; ++i)
						{
							IndexTickData s = (IndexTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(IndexTickData));
							// Same digit rule as GetTicks: two by default for indexes, three
							// otherwise.
							int digits = GetDigits(stocks, s.sSymbol, 2);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else if (type == StockType.期货)
				{
					ret = getLastFuturesNTicks(sList, n, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(FuturesTickData));
						for (int i = 0; i < count; ++i)
						{
							FuturesTickData s = (FuturesTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(FuturesTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else if (type == StockType.期权)
				{
					ret = getLastOptionsNTicks(sList, n, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(OptionsTickData));
						for (int i = 0; i < count; ++i)
						{
							OptionsTickData s = (OptionsTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(OptionsTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}
				else
				{
					ret = getLastSecurityNTicks(sList, n, out ptr, out count);
					if (ret == 0)
					{
						int size = Marshal.SizeOf(typeof(SecurityTickData));
						for (int i = 0; i < count; ++i)
						{
							SecurityTickData s = (SecurityTickData)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(SecurityTickData));
							int digits = GetDigits(stocks, s.sSymbol, 3);
							list.Add(ConvertToTickData(s, digits));
						}
					}
				}

				// As in GetTicks, a single check after the branches logs any nonzero native
				// result.
				if (ret != 0)
				{
					LogHelper.Error("获取当日当前时刻最新的N笔Tick数据失败，返回值：" + ret);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetLastNTickData异常", ex);
			}
			return list;
		}

		/// <summary>
		/// 获取指定时间段的历史K线数据
		/// </summary>
		/// <param name="stocks">股票代码列表</param>
		/// <param name="beginDate">开始日期，格式:yyyymmdd</param>
		/// <param name="endDate">结束日期，格式:yyyymmdd</param>
		/// <param name="frequency">周期:1m/5m/15m/30m/60m/1d/1w/1mon</param>
		/// <param name="type">复权类型</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public ObservableCollection<StockKData> GetSecurityKdata(IEnumerable<StockInfoItem> stocks, string beginDate, string endDate, string frequency, KdataRestoreType type)
		{
			ObservableCollection<StockKData> list = new ObservableCollection<StockKData>();
			IntPtr ptr = IntPtr.Zero;
			int count = 0;
			if (!IsConnected)
			{
				return list;
			}

			try
			{
				// The restore type goes to the native function as the enum member's name via
				// ToString, so renaming a KdataRestoreType member changes the value the library
				// receives.
				int ret = getSecurityKdata(GetCodeList(stocks, ","), beginDate, endDate, frequency, type.ToString(), out ptr, out count);
				if (ret == 0)
				{
					// Every K-line query uses SecurityKdata as its record, so the stride is the
					// same in all three K-line methods.
					int size = Marshal.SizeOf(typeof(SecurityKdata));
					for (int i = 0; i < count; ++i)
					{
						SecurityKdata kdata = (SecurityKdata)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(SecurityKdata));
						// Digits default to three and are looked up by the record's symbol against
						// the requested StockCode values.
						int digits = GetDigits(stocks, kdata.sSymbol, 3);
						list.Add(ConvertToKdata(kdata, digits));
					}
				}
				else
				{
					LogHelper.Error("获取指定时间段的历史K线数据失败，返回值：" + ret);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetSecurityKdata异常", ex);
			}
			return list;
		}

		/// <summary>
		/// 获取指定数量的历史K线数据
		/// </summary>
		/// <param name="stocks">股票代码列表</param>
		/// <param name="n">最新N条</param>
		/// <param name="frequency">周期:1m/5m/15m/30m/60m/1d/1w/1mon</param>
		/// <param name="type">复权类型</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public ObservableCollection<StockKData> GetLastSecurityNKdata(IEnumerable<StockInfoItem> stocks, int n, string frequency, KdataRestoreType type)
		{
			ObservableCollection<StockKData> list = new ObservableCollection<StockKData>();
			IntPtr ptr = IntPtr.Zero;
			int count = 0;
			if (!IsConnected)
			{
				return list;
			}

			try
			{
				// The argument order follows DelegateGetLastSecurityNKdata: the out parameters
				// come before frequency and restore type, unlike the other K-line exports.
				int ret = getLastSecurityNKdata(GetCodeList(stocks, ","), n, out ptr, out count, frequency, type.ToString());
				// A nonzero result simply yields the empty list; this method has no else branch,
				// so nothing is logged.
				if (ret == 0)
				{
					int size = Marshal.SizeOf(typeof(SecurityKdata));
					for (int i = 0; i < count; ++i)
					{
						SecurityKdata kdata = (SecurityKdata)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(SecurityKdata));
						int digits = GetDigits(stocks, kdata.sSymbol, 3);
						list.Add(ConvertToKdata(kdata, digits));
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetLastSecurityNKdata异常", ex);
			}
			return list;
		}

		/// <summary>
		/// 获取指定时刻前后N笔K线数据
		/// </summary>
		/// <param name="stocks">股票代码列表</param>
		/// <param name="nums">以逗号分割的字符串，0返回0条，n返回之前（不包含指定时间）N条，n,n返回之前（不包含指定时间）N条后之后N条，0,n返回之后N条</param>
		/// <param name="time">指定时间</param>
		/// <param name="frequency">周期:1m/5m/15m/30m/60m/1d/1w/1mon</param>
		/// <param name="type">复权类型</param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public ObservableCollection<StockKData> GetSecurityNKdataByTime(IEnumerable<StockInfoItem> stocks, string nums, string time, string frequency, KdataRestoreType type)
		{
			ObservableCollection<StockKData> list = new ObservableCollection<StockKData>();
			IntPtr ptr = IntPtr.Zero;
			int count = 0;
			if (!IsConnected)
			{
				return list;
			}

			try
			{
				// nums is passed through unparsed; the forms it may take ("n", "n,n", "0,n") are
				// given in the summary above.
				int ret = getSecurityNKdataByTime(GetCodeList(stocks, ","), nums, time, frequency, type.ToString(), out ptr, out count);
				if (ret == 0)
				{
					int size = Marshal.SizeOf(typeof(SecurityKdata));
					for (int i = 0; i < count; ++i)
					{
						SecurityKdata kdata = (SecurityKdata)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (size * i)), typeof(SecurityKdata));
						int digits = GetDigits(stocks, kdata.sSymbol, 3);
						list.Add(ConvertToKdata(kdata, digits));
					}
				}
				else
				{
					LogHelper.Error("获取指定时刻前后N笔K线数据失败，返回值：" + ret);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetSecurityNKdataByTime异常", ex);
			}
			return list;
		}

		/// <summary>
		/// 指定证券代码获取其证券信息结构体指针(传入空字符串代表获取所有的证券代码信息)
		/// </summary>
		/// <param name="code"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		[System.Security.SecurityCritical]
		[HandleProcessCorruptedStateExceptions]
		public CodeInfo GetCodeInfo(string code, string date = null)
		{
			// A default CodeInfo has zero numbers and null strings, and it is what callers get
			// when the native call fails or throws.
			CodeInfo info = new CodeInfo();
			try
			{
				IntPtr ptr = IntPtr.Zero;
				// This call does not check IsConnected. A null date, the default, is passed
				// straight through to the native function.
				int ret = getCodeInfo(code, out ptr, date);
				if (ret == 0)
				{
					// Only the single struct at ptr is read, even when an empty code requests
					// information for every security.
					info = (CodeInfo)Marshal.PtrToStructure(ptr, typeof(CodeInfo));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("调用方法GetCodeInfo异常", ex);
			}
			return info;

		}

		/// <summary>
		/// 证劵或者指数K线数据结构体
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Sequential, Pack = 1)]
		public struct SecurityKdata
		{
			/// <summary>
			/// 证券月标
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			public String sSymbol;
			/// <summary>
			/// 交易日期 YYYYMMDD
			/// </summary>
			public int uDay;
			/// <summary>
			/// 交易时间 HHmmss
			/// </summary>
			public int nTime;
			/// <summary>
			/// 开
			/// </summary>
			public int nValOpen;
			/// <summary>
			///高
			/// </summary>
			public int nValHigh;
			/// <summary>
			///低
			/// </summary>
			public int nValLow;
			/// <summary>
			///收
			/// </summary>
			public int nValClose;
			/// <summary>
			/// 成交量(当日累积量)	
			/// </summary>
			public Int64 i64Volume;
			/// <summary>
			/// 成交额(当日累积量)
			/// </summary>
			public Int64 i64ValTotal;
			/// <summary>
			/// 持仓量
			/// </summary>
			public Int64 i64OpenInterest;
		};

		/// <summary>
		/// 证劵数据结构体
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct SecurityTickData
		{
			/// <summary>
			/// 证券月标 上交所和深交所均为6位字符结尾空补位证券代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
			public String sSymbol;
			/// <summary>
			/// 时间(HHmmssSSS)
			/// </summary>
			public int nTime;
			/// <summary>
			/// 状态
			/// </summary>
			public int nStatus;
			/// <summary>
			/// 前收盘价
			/// </summary>
			public uint uPreClose;
			/// <summary>
			/// 开盘价
			/// </summary>
			public uint uOpen;
			/// <summary>
			///最高价
			/// </summary>
			public uint uHigh;
			/// <summary>
			///最低价
			/// </summary>
			public uint uLow;
			/// <summary>
			///最新价
			/// </summary>
			public uint uMatch;
			/// <summary>
			///申卖价
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public uint[] uAskPrice;
			/// <summary>
			/// 申卖量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public uint[] uAskVol;
			/// <summary>
			/// 申买价
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public uint[] uBidPrice;
			/// <summary>
			/// 申买量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public uint[] uBidVol;
			/// <summary>
			/// 成交笔数
			/// </summary>
			public uint uNumTrades;
			/// <summary>
			/// 成交总量
			/// </summary>
			public Int64 iVolume;
			/// <summary>
			/// 成交总金额
			/// </summary>
			public Int64 iTurnover;
			/// <summary>
			/// 委托买入总量 (SC-为总委买数量)
			/// </summary>
			public Int64 iTotalBidVol;
			/// <summary>
			/// 委托卖出总量 (SC-为总委卖数量)
			/// </summary>
			public Int64 iTotalAskVol;
			/// <summary>
			/// 加权平均委买价格
			/// </summary>
			public uint uWeightedAvgBidPrice;
			/// <summary>
			/// 加权平均委卖价格
			/// </summary>
			public uint uWeightedAvgAskPrice;
			/// <summary>
			/// IOPV净值估值
			/// </summary>
			public Int32 nIOPV;
			/// <summary>
			/// 到期收益率
			/// </summary>
			public Int32 nYieldToMaturity;
			/// <summary>
			/// 涨停价
			/// </summary>
			public uint uHighLimited;
			/// <summary>
			/// 跌停价
			/// </summary>
			public uint uLowLimited;
			/// <summary>
			/// 证券信息前缀
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
			public string sPrefix;
			/// <summary>
			/// 市盈率
			/// </summary>
			public Int32 nSyl1;
			/// <summary>
			/// 市盈率
			/// </summary>
			public Int32 nSyl2;
			/// <summary>
			/// 升跌2（对比上一笔成交价）
			/// </summary>
			public Int32 nSD2;
			/// <summary>
			/// 交易阶段代码
			/// 权证 为标的证券代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string sTradingPhraseCode;
			/// <summary>
			/// 升级以前的参考IOPV
			/// </summary>
			public int nPreIOPV;
		};

		/// <summary>
		/// 指数数据结构体
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct IndexTickData
		{
			/// <summary>
			/// 证券代码 上交所和深交所均为6位字符结尾空补位证券代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
			public String sSymbol;
			/// <summary>
			/// 时间(HHmmssSSS)
			/// </summary>
			public int nTime;
			/// <summary>
			/// 今开盘指数
			/// </summary>
			public Int32 nOpenIndex;
			/// <summary>
			/// 最高指数
			/// </summary>
			public Int32 nHighIndex;
			/// <summary>
			/// 最低指数
			/// </summary>
			public Int32 nLowIndex;
			/// <summary>
			/// 最新指数
			/// </summary>
			public Int32 nLastIndex;
			/// <summary>
			/// 参与计算相应指数的交易数量
			/// </summary>
			public Int64 iTotalVolume;
			/// <summary>
			/// 参与计算相应指数的成交金额
			/// </summary>
			public Int64 iTurnover;
			/// <summary>
			/// 前盘指数
			/// </summary>
			public Int32 nPreCloseIndex;
		};

		/// <summary>
		/// 期货数据结构体
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct FuturesTickData
		{
			/// <summary>
			/// 证券代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			public String sSymbol;
			/// <summary>
			/// 时间(HHmmssSSS)
			/// </summary>
			public int nTime;
			/// <summary>
			/// 状态：0集合竞价申报 1集合竞价申报截止 2连续交易 3交易中断 4闭市 
			/// </summary>
			public int nStatus;
			/// <summary>
			/// 昨持仓量
			/// </summary>
			public Int64 iPreOpenInterest;
			/// <summary>
			/// 昨收盘价
			/// </summary>
			public uint uPreClose;
			/// <summary>
			/// 昨结算价
			/// </summary>
			public uint uPreSettlePrice;
			/// <summary>
			/// 开盘价
			/// </summary>
			public uint uOpen;
			/// <summary>
			/// 最高价
			/// </summary>
			public uint uHigh;
			/// <summary>
			/// 最低价
			/// </summary>
			public uint uLow;
			/// <summary>
			/// 最新价
			/// </summary>
			public uint uMatch;
			/// <summary>
			/// 成交总量
			/// </summary>
			public Int64 iVolume;
			/// <summary>
			/// 成交总金额
			/// </summary>
			public Int64 iTurnover;
			/// <summary>
			/// 持仓量
			/// </summary>
			public Int64 iOpenInterest;
			/// <summary>
			/// 今收盘价
			/// </summary>
			public uint uClose;
			/// <summary>
			/// 今结算价
			/// </summary>
			public uint uSettlePrice;
			/// <summary>
			/// 涨停价
			/// </summary>
			public uint uHighLimited;
			/// <summary>
			/// 跌停价
			/// </summary>
			public uint uLowLimited;
			/// <summary>
			/// 昨虚实度
			/// </summary>
			public Int32 nPreDelta;
			/// <summary>
			/// 今虚实度
			/// </summary>
			public Int32 nCurrDelta;
			/// <summary>
			/// 申卖价
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public uint[] uAskPrice;
			/// <summary>
			/// 申卖量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public uint[] uAskVol;
			/// <summary>
			/// 申买价
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public uint[] uBidPrice;
			/// <summary>
			/// 申买量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public uint[] uBidVol;
		};

		/// <summary>
		/// 期权行情数据结构体
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct OptionsTickData
		{
			/// <summary>
			/// 证券代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			public String sSymbol;
			/// <summary>
			/// 数据时间戳(HHmmssSSS)
			/// </summary>
			public int nDataTimestamp;
			/// <summary>
			/// 前结算价
			/// </summary>
			public Int64 iPreSettlPrice;
			/// <summary>
			/// 结算价
			/// </summary>
			public Int64 iSettlPrice;
			/// <summary>
			/// 开盘价
			/// </summary>
			public Int64 iOpenPx;
			/// <summary>
			/// 最高价
			/// </summary>
			public Int64 iHighPx;
			/// <summary>
			/// 最低价
			/// </summary>
			public Int64 iLowPx;
			/// <summary>
			/// 最新价
			/// </summary>
			public Int64 iLastPx;
			/// <summary>
			/// 当前集合竞价价格
			/// </summary>
			public Int64 iAuctionPrice;
			/// <summary>
			/// 集合竞价匹配数量
			/// </summary>
			public Int64 iAuctionQty;
			/// <summary>
			/// 市场总持仓量
			/// </summary>
			public Int64 iTotalLongPosition;
			/// <summary>
			/// 买1-5的数量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public Int64[] iBidSize;
			/// <summary>
			/// 买1-5的价格
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public Int64[] iBidPx;
			/// <summary>
			/// 卖1-5的数量
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public Int64[] iOfferSize;
			/// <summary>
			/// 卖1-5的价格
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public Int64[] iOfferPx;
			/// <summary>
			/// 总的申买数量
			/// </summary>
			public Int64 iTotalVolumeTrade;
			/// <summary>
			/// 总的申卖数量
			/// </summary>
			public Int64 iTotalValueTrade;
			/// <summary>
			/// 交易阶段代码
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string sTradingPhaseCode;
			/// <summary>
			/// 交易阶段开始时间(HHmmssSSS)
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
			public string sTransactTimeOnly;
		};

		/// <summary>
		/// 证券信息
		/// </summary>
		public struct CodeInfo
		{
			/// <summary>
			/// This struct has no StructLayout attribute, so it uses C#'s default sequential layout
			/// with natural alignment rather than Pack = 1. For example, the marshaler pads three
			/// bytes after the one-byte uIsHalt so that uMarginUnit starts on a four-byte boundary.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			public String sSymbol;				//证券月标	
			public int nSectype;				//证券子类型	参考内部定义SecurityID
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			public string sSecname;				//证券名称
			public uint uDate;                  //时间戳
			public uint uHighLimited;           //当前涨停价
			public uint uLowLimited;            //当前跌停价
			public int nMultiplier;             //合约单位
			public int nMarginRatio;            //品种保证金比例	
			public int nPriceTick;              //证券价位精度 需要使用小数点左边或者右边数据除以10000
			public Int64 iCapital;              //个股标的证券的总股数
			public uint uCapChangeDate;         //最近一次股票变动日期
			public uint uTradeDatein;           //权证上市日期/期权合约开始日期
			public uint uTradeDateout;          //权证行权日期/期权合约到期日期
			/// <summary>
			/// This is the only one-byte field in the struct, which is why padding follows it under
			/// the default packing.
			/// </summary>
			public byte uIsHalt;           		//清算状态		
			public uint uMarginUnit;       		//权证保证金单位
			public int nMarginRatioParam1; 		//多头保证金参数
			public int nMarginRatioParam2; 		//空头保证金参数
		};

		/// <summary>
		/// 关闭连接
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate void DelegateClose();

		/// <summary>
		/// 连接服务器
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateConnect(string ip, int port, string user, string pass);

		/// <summary>
		/// The native side fills pTick with the address of a contiguous record array and count with
		/// its length; both are read only when the return value is 0.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetTicks(String list, String beginTime, String endTime, out IntPtr pTick, out int count);

		/// <summary>
		/// n bounds how many latest records are requested; the actual number received is whatever
		/// count returns.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetLastNTicks(String list, int n, out IntPtr pTick, out int count);

		/// <summary>
		/// fq carries the restore type's enum name; the dates use the yyyymmdd form given in
		/// GetSecurityKdata's summary.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetSecurityKdata(String list, String beginDate, String endDate, String frequency, String fq, out IntPtr pKdata, out int count);

		/// <summary>
		/// The out parameters sit in the middle of this signature. Reordering them here means
		/// updating the call in GetLastSecurityNKdata to match.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetLastSecurityNKdata(String list, int n, out IntPtr pKdata, out int count, String frequency, String fq);

		/// <summary>
		/// Same shape as DelegateGetSecurityKdata, with the date range replaced by the nums string
		/// and a single reference time.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetSecurityNKdataByTime(String list, String nums, String bytime, String frequency, String fq, out IntPtr pKdata, out int count);

		/// <summary>
		/// ptr receives the address of a single CodeInfo. The date argument may arrive as null.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		private delegate int DelegateGetCodeInfo(string code, out IntPtr ptr, string date);

		/// <summary>
		/// Maps a stock tick onto the shared model. Every price field goes through GetDecimal with
		/// the same digit count, while volume and turnover are copied without scaling.
		/// </summary>
		private ContractTickData ConvertToTickData(SecurityTickData tickData, int digits = 3)
		{
			// Time stays the raw HHmmssSSS integer, and the trading phase code is carried over as
			// the marshaled string.
			var newItem = new ContractTickData()
			{
				InstrumentID = tickData.sSymbol,
				Time = tickData.nTime,
				PreClosePrice = GetDecimal(tickData.uPreClose, digits),
				OpenPrice = GetDecimal(tickData.uOpen, digits),
				HighPrice = GetDecimal(tickData.uHigh, digits),
				LowPrice = GetDecimal(tickData.uLow, digits),
				LastPrice = GetDecimal(tickData.uMatch, digits),
				HighLimitedPrice = GetDecimal(tickData.uHighLimited, digits),
				LowLimitedPrice = GetDecimal(tickData.uLowLimited, digits),
				TotalVolume = tickData.iVolume,
				TotalAmount = tickData.iTurnover,
				TradingPhaseCode = tickData.sTradingPhraseCode,
				BuyList = new List<TickPriceInfo>(),
				SellList = new List<TickPriceInfo>()
			};

			// The loop length comes from uBidPrice, 10 by its SizeConst. Ask and volume arrays are
			// indexed with the same i, so all four arrays must keep equal sizes.
			for (int i = 0; i < tickData.uBidPrice.Length; i++)
			{
				// Levels are numbered from 1: the best bid is Index 1. Bid and ask at the same
				// level share that Index.
				var buyItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.uBidPrice[i], digits),
					Volume = tickData.uBidVol[i]
				};
				var sellItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.uAskPrice[i], digits),
					Volume = tickData.uAskVol[i]
				};
				newItem.BuyList.Add(buyItem);
				newItem.SellList.Add(sellItem);
			}
			return newItem;
		}

		/// <summary>
		/// Index ticks carry no order book or price limits. BuyList, SellList and the limit prices
		/// are never assigned, so they keep whatever ContractTickData defaults to.
		/// </summary>
		private ContractTickData ConvertToTickData(IndexTickData tickData, int digits = 2)
		{
			// Index values are Int32 and go through the int overload of GetDecimal, with a default
			// of two decimal places.
			var newItem = new ContractTickData()
			{
				InstrumentID = tickData.sSymbol,
				Time = tickData.nTime,
				PreClosePrice = GetDecimal(tickData.nPreCloseIndex, digits),
				OpenPrice = GetDecimal(tickData.nOpenIndex, digits),
				HighPrice = GetDecimal(tickData.nHighIndex, digits),
				LowPrice = GetDecimal(tickData.nLowIndex, digits),
				LastPrice = GetDecimal(tickData.nLastIndex, digits),
				TotalVolume = tickData.iTotalVolume,
				TotalAmount = tickData.iTurnover
			};

			return newItem;
		}

		/// <summary>
		/// Futures records add close and settlement prices on top of the stock fields. The order
		/// book has five levels, per the SizeConst of 5.
		/// </summary>
		private ContractTickData ConvertToTickData(FuturesTickData tickData, int digits = 3)
		{
			var newItem = new ContractTickData()
			{
				InstrumentID = tickData.sSymbol,
				Time = tickData.nTime,
				PreClosePrice = GetDecimal(tickData.uPreClose, digits),
				OpenPrice = GetDecimal(tickData.uOpen, digits),
				HighPrice = GetDecimal(tickData.uHigh, digits),
				LowPrice = GetDecimal(tickData.uLow, digits),
				LastPrice = GetDecimal(tickData.uMatch, digits),
				HighLimitedPrice = GetDecimal(tickData.uHighLimited, digits),
				LowLimitedPrice = GetDecimal(tickData.uLowLimited, digits),
				ClosePrice = GetDecimal(tickData.uClose, digits),
				PreSettlePrice = GetDecimal(tickData.uPreSettlePrice, digits),
				SettlePrice = GetDecimal(tickData.uSettlePrice, digits),
				TotalVolume = tickData.iVolume,
				TotalAmount = tickData.iTurnover,
				BuyList = new List<TickPriceInfo>(),
				SellList = new List<TickPriceInfo>()
			};
			// Runs five times for futures, building buy and sell levels 1 to 5 in step.
			for (int i = 0; i < tickData.uBidPrice.Length; i++)
			{
				var buyItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.uBidPrice[i], digits),
					Volume = tickData.uBidVol[i]
				};
				var sellItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.uAskPrice[i], digits),
					Volume = tickData.uAskVol[i]
				};
				newItem.BuyList.Add(buyItem);
				newItem.SellList.Add(sellItem);
			}
			return newItem;
		}

		/// <summary>
		/// Option prices are Int64 and use the long overload of GetDecimal. The model's
		/// PreClosePrice is filled from the previous settlement price, so it equals PreSettlePrice.
		/// </summary>
		private ContractTickData ConvertToTickData(OptionsTickData tickData, int digits = 3)
		{
			// TotalVolume and TotalAmount come from iTotalVolumeTrade and iTotalValueTrade. The
			// phase start time in sTransactTimeOnly is not carried over.
			var newItem = new ContractTickData()
			{
				InstrumentID = tickData.sSymbol,
				Time = tickData.nDataTimestamp,
				PreClosePrice = GetDecimal(tickData.iPreSettlPrice, digits),
				OpenPrice = GetDecimal(tickData.iOpenPx, digits),
				HighPrice = GetDecimal(tickData.iHighPx, digits),
				LowPrice = GetDecimal(tickData.iLowPx, digits),
				LastPrice = GetDecimal(tickData.iLastPx, digits),
				PreSettlePrice = GetDecimal(tickData.iPreSettlPrice, digits),
				SettlePrice = GetDecimal(tickData.iSettlPrice, digits),
				TotalVolume = tickData.iTotalVolumeTrade,
				TotalAmount = tickData.iTotalValueTrade,
				TradingPhaseCode = tickData.sTradingPhaseCode,
				BuyList = new List<TickPriceInfo>(),
				SellList = new List<TickPriceInfo>()
			};
			// Five levels, taken from the iBidPx length; bid and offer sizes are Int64 volumes
			// copied without scaling.
			for (int i = 0; i < tickData.iBidPx.Length; i++)
			{
				var buyItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.iBidPx[i], digits),
					Volume = tickData.iBidSize[i]
				};
				var sellItem = new TickPriceInfo()
				{
					Index = i + 1,
					Price = GetDecimal(tickData.iOfferPx[i], digits),
					Volume = tickData.iOfferSize[i]
				};
				newItem.BuyList.Add(buyItem);
				newItem.SellList.Add(sellItem);
			}
			return newItem;
		}

		/// <summary>
		/// Converts one K-line bar: the four prices are scaled by GetDecimal, while the two
		/// cumulative totals are copied as they are.
		/// </summary>
		private StockKData ConvertToKdata(SecurityKdata kdata, int digits = 3)
		{
			// The date and time fields are combined into a DateTime by DateTimeUtils. Open
			// interest in i64OpenInterest is not mapped.
			var newItem = new StockKData()
			{
				StockCode = kdata.sSymbol,
				Time = DateTimeUtils.GetDateTime(kdata.uDay, kdata.nTime),
				NOpen = GetDecimal(kdata.nValOpen, digits),
				NHigh = GetDecimal(kdata.nValHigh, digits),
				NLow = GetDecimal(kdata.nValLow, digits),
				NClose = GetDecimal(kdata.nValClose, digits),
				IVolume = kdata.i64Volume,
				IValTotal = kdata.i64ValTotal
			};

			return newItem;
		}

		/// <summary>
		/// Builds the instrument list the native functions take. An empty sequence yields an empty
		/// string, and a null sequence throws inside the callers' try blocks.
		/// </summary>
		private string GetCodeList(IEnumerable<StockInfoItem> stocks, string split = ",")
		{
			var codeList = string.Empty;
			foreach (var item in stocks)
			{
				// A separator goes in only once something is already present, so there is none
				// before the first entry or after the last.
				if (!string.IsNullOrEmpty(codeList))
				{
					codeList += split;
				}
				// Every entry has the form Market, a dot, then StockCode, so even an item with
				// empty fields adds at least ".".
				codeList += item.Market + "." + item.StockCode;
			}
			return codeList;
		}

		/// <summary>
		/// Picks the rounding precision for one returned record by matching its symbol against the
		/// request list.
		/// </summary>
		private int GetDigits(IEnumerable<StockInfoItem> stocks, string code, int defaultDigits)
		{
			int digits = defaultDigits;
			// The comparison is exact string equality, so a symbol that differs from StockCode in
			// any character, such as padding or a market prefix, gets the default.
			var result = stocks.Where(p => p.StockCode == code);
			// With duplicate codes in the list, the first match wins.
			if (result.Count() > 0)
			{
				int priceDigits = result.FirstOrDefault().PriceDigits;
				// Zero or negative PriceDigits counts as "not set" and keeps the caller's default:
				// two for indexes, three elsewhere.
				if (priceDigits > 0)
				{
					digits = priceDigits;
				}
			}
			return digits;
		}

		/// <summary>
		/// The native prices are fixed-point integers in units of 1/10000. For example, 123456 with
		/// 3 digits gives 12.3456, which rounds to 12.346.
		/// </summary>
		private decimal GetDecimal(int num,int digits)
		{
			// new decimal(0.0001) converts from double, but 0.0001 is represented exactly in
			// decimal, so the product is exact before rounding.
			decimal ret = new decimal(0.0001) * num;
			// Midpoints round away from zero. For example, 12.345 at 2 digits gives 12.35, and
			// -0.0005 at 3 digits gives -0.001. A digits value above 28 makes Math.Round throw.
			ret = Math.Round(ret, digits, MidpointRounding.AwayFromZero);
			return ret;
		}

		/// <summary>
		/// Same scaling for the unsigned price fields of stock and futures ticks; the overload
		/// keeps uint values from converting implicitly to long.
		/// </summary>
		private decimal GetDecimal(uint num, int digits)
		{
			decimal ret = new decimal(0.0001) * num;
			ret = Math.Round(ret, digits, MidpointRounding.AwayFromZero);
			return ret;
		}

		/// <summary>
		/// Used for the Int64 option prices and any long argument. Decimal holds the full Int64
		/// range, so the multiplication cannot overflow.
		/// </summary>
		private decimal GetDecimal(long num, int digits)
		{
			decimal ret = new decimal(0.0001) * num;
			ret = Math.Round(ret, digits, MidpointRounding.AwayFromZero);
			return ret;
		}
	}
}
