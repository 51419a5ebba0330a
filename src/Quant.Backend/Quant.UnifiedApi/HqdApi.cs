using System;
using System.Runtime.InteropServices;
namespace Quant.UnifiedApi
{
    /// <summary>
    /// Every struct here uses Pack = 1 with sequential layout, so the managed field order, types
    /// and fixed sizes must match the native byte layout exactly. Adding, reordering or resizing a
    /// field shifts every field after it and corrupts what the native side reads or writes.
    /// </summary>
    public class HqdApi {
		#region 常量定义
		/// <summary>
		/// TCP传代理没有代理：直连
		///</summary>
		public const int TCP_PROXY_NONE = 0;
		/// <summary>
		/// TCP传代理类型SOCKET5
		///</summary>
		public const int TCP_PROXY_SOCKET5   = 1;
		/// <summary>
		/// TCP传代理类型HTTP代理
		///</summary>
		public const int TCP_PROXY_HTTP      = 2;

		/// <summary>
		/// 正确
		///</summary>
		public const int HQDE_OK       = 0;
		/// <summary>
		/// 失败 如没有连接网络服务器，也没有设置直接对数据的访问模式。
		///</summary>
		public const int HQDE_FAIL     = 1;
		/// <summary>
		/// 文件读写
		///</summary>
		public const int HQDE_FILEIO   = 2;
		/// <summary>
		/// 网络读写错误
		///</summary>
		public const int HQDE_NETIO    = 3;
		/// <summary>
		/// 用户错误
		///</summary>
		public const int HQDE_USER     = 4;
		/// <summary>
		/// 权限错误
		///</summary>
		public const int HQDE_POWER    = 5;
		/// <summary>
		/// 品种错误
		///</summary>
		public const int HQDE_MAKRET   = 6;
		/// <summary>
		/// 合约错误
		///</summary>
		public const int HQDE_CODE     = 7;
		/// <summary>
		/// 年星路径错误
		///</summary>
		public const int HQDE_YEARPATH = 8;
		/// <summary>
		/// 没有数据 如取分钟数据没有或者取日线数据没有。可能是数据文件没有或者空
		///</summary>
		public const int HQDE_NODATA   = 9;
		/// <summary>
		/// 未连接错误 当取数据时发送未连接行情服务器将返回此错误码
		///</summary>
		public const int HQDE_NOTCONNECT = 50;
		/// <summary>
		/// 参数错误
		///</summary>
		public const int HQDE_ARGS     = 51;
		/// <summary>
		/// 超时
		///</summary>
		public const int HQDE_TIMEOUT  = 52;
		/// <summary>
		/// 无信息服务器 如用静态IP直接连行情服务器，但是返回了行情服务器地址却无信息地址
		///</summary>
		public const int SSERR_NOINFOSVR = 54;
		/// <summary>
		/// 版本比较低: 在连接服务器时，返回此错误码一般是要提示客户重新下载客户端
		///</summary>
		public const int SSERR_VER       = 55;
		/// <summary>
		/// 行情服务器过期: 一般是我们行情服务器数据没能即使更新造成
		///</summary>
		public const int SSERR_DATEOUT   = 56;
		/// <summary>
		/// 行情数据格式比较老
		///</summary>
		public const int SSERR_PIKDATAVER= 57;
		/// <summary>
		/// 该类型数据没有定义
		///</summary>
		public const int HQDE_NODEF      = 70;

		/// <summary>
		/// 连接代理服务器失败
		///</summary>
		public const int TCP_PROXYCONNECT = 113;
		/// <summary>
		/// 代理服务器验证失败
		///</summary>
		public const int TCP_PROXYAUTH   = 114;

		//-------------------------品种市场定义---------------------
		/// <summary>
		/// 上交所        SH
		///</summary>
		public const int HQD_MARKET_SH          = 1;
		/// <summary>
		/// 深交所        SZ
		///</summary>
		public const int HQD_MARKET_SZ          = 2;
		/// <summary>
		/// 中金所       CFE
		///</summary>
		public const int HQD_MARKET_CFFEX       = 3;
		/// <summary>
		/// 郑州期货交易所  CZC
		///</summary>
		public const int HQD_MARKET_CZCE        = 4;
		/// <summary>
		/// 大连商品交易所  DCE
		///</summary>
		public const int HQD_MARKET_DCE         = 5;
		/// <summary>
		/// 上海期货交易所  SHF
		///</summary>
		public const int HQD_MARKET_SHFE        = 6;
		/// <summary>
		/// 上海商品交易所  SHOP
		///</summary>
		public const int HQD_MARKET_SHOP        = 8;
		//---------------------------------------------------------
		/// <summary>
		/// 最大速度
		///</summary>
		public const int HQD_MAX_SPEED           = -1;
		/// <summary>
		/// 客户端版本号
		///</summary>
		public const int HQDSVR_CLIENTVER = 0x10002000;
		//---交易日读取
		/// <summary>
		/// 非交易日
		///</summary>
		public const int TDATE_CLOSE     = 0;
		/// <summary>
		/// 交易日
		///</summary>
		public const int TDATE_OPEN      = 1;
		/// <summary>
		/// 最小年份
		///</summary>
		public const int TDATE_MINYEAR   = 2000;
		/// <summary>
		/// 最大年份
		///</summary>
		public const int TDATE_MAXYEAR    = 2100;
		/// <summary>
		/// 每次读1024个交易日
		///</summary>
		public const int TRADEDATE_BUFSIZE  =  (256*16);
		//-------------------------------------------------
		#region K线常量
		/// <summary>
		/// K线请求类型，原始K线数据文件
		///</summary>
		public const int HQD_KLINE_REQ_RAW        = 0;
		/// <summary>
		/// K线请求类型，品种二级K线数据文件
		///</summary>
		public const int HQD_KLINE_REQ_BEX        = 1;
		/// <summary>
		/// K线请求类型，否则
		///</summary>
		public const int HQD_KLINE_REQ_FEX        = 2;
		/// <summary>
		/// K线文件类型:分钟明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_MINUTE   = 0;
		/// <summary>
		/// K线文件类型:小时明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_HOUR     = 1;
		/// <summary>
		/// K线文件类型:日明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_DAY      = 2;
		/// <summary>
		/// K线文件类型:周明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_WEEK     = 3;
		/// <summary>
		/// K线文件类型:月明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_MONTH    = 4;
		/// <summary>
		/// K线文件类型:月明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_QUARTER  = 5;
		/// <summary>
		/// K线文件类型:年明细文件
		///</summary>
		public const int HQD_KLINE_CYCLE_YEAR     = 6;
		/// <summary>
		/// K线文件类型:多天请求用此标记
		///</summary>
		public const int HQD_KLINE_CYCLE_SELF     = 255;
		#endregion
		#endregion

		#region Handle , 数据结构定义。接口函数定义
		/// <summary>
		/// 1 标识符开始，标志文件
		///</summary>
		public const int FLAG_DREC_HEAD = 56026;

		//------------------------------------
		/// <summary>
		/// 标识信息
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_Hqd_SecurityId
		{
			/// <summary>
			/// 品种ID
			///</summary>
			public byte  market_id;
			/// <summary>
			/// 合约代码,或market_id中的压缩后的一代码
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 31)] 
			public string  code;
		}
		//------------------------------------
		/// <summary>
		/// 数据文件中的一条K记录,均为二进制数
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_KdataItem
		{
			/// <summary>
			/// value & 0xffff(低位17~31位)：年,(value >> 17)*3600*24+(value&0x10000 >> 16)*3600*12 +(value&0x8000 >> 15)*3600*6+(value&0x1f)根据标志1 12 2 这个公式算出是秒，HTM计算
			///</summary>
			public uint  uDay;

			// 时间值, 这个是带时间的格式，需要的可以用这个方式得到时间
			// 如: value & 0xffff(低位0~15位): 年
			//      value & 0xfff000(低位16位开始的12位数)>>12：月
			//      value >>12   & 0x3f (从第28位开始获取6位数) : 日
			//      value >>8   & 0xf   (从第24位开始获取4位数) : 时
			//      (value>>8) & (0xfc<<16))>>16 (取出第24位开始的8位数后，从第16位开始取出6位数) : 分
			//      value & 0xff(从第0位开始的8位数) : 秒
			/// <summary>
			/// HTM计算保存最后一笔的时间，year=nTime&0x0000ffff;month=nTime>>16&0x00000FFF;day=nTime>>20&0x0000003F;第28位对应的是，没有用 另外前5位没有使用
			///</summary>
			public int  nTime;
			/// <summary>
			/// 开
			///</summary>
			public int  nValOpen;
			/// <summary>
			/// 高
			///</summary>
			public int  nValHigh;
			/// <summary>
			/// 低
			///</summary>
			public int  nValLow;
			/// <summary>
			/// 收
			///</summary>
			public int  nValClose;
			/// <summary>
			/// 总量
			///</summary>
			public long  i64Volume;
			/// <summary>
			/// 成交金额
			///</summary>
			public long  i64ValTotal;
			/// <summary>
			/// 保留
			///</summary>
			public int  nRes1;
			/// <summary>
			/// 保留
			///</summary>
			public int  nRes2;
		}
		//------------------------------------
		/// <summary>
		/// API请求返回的数据结构
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_KlineData
		{
			/// <summary>
			/// 品种信息
			///</summary>
			public T_Hqd_SecurityId  id;
			/// <summary>
			/// K线数据值
			///</summary>
			public T_KdataItem   data;
		}
		//------------------------------------
		/// <summary>
		/// 请求K线的数据结构
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_Kline_Req
		{
			/// <summary>
			/// 要取数据的证券代码
			///</summary>
			public T_Hqd_SecurityId  id;
			/// <summary>
			/// 请求的数据类型
			///          HQD_KLINE_REQ_RAW,原始K线数据文件 
			///          HQD_KLINE_REQ_BEX,品种二级K线数据文件 
			///          HQD_KLINE_REQ_FEX,否则
			///</summary>
			public byte  req_type;
			/// <summary>
			/// K线文件类型
			///          HQD_KLINE_CYCLE_MINUTE   分钟明细文件
			///          HQD_KLINE_CYCLE_HOUR     小时明细文件
			///          HQD_KLINE_CYCLE_DAY      日明细文件
			///          HQD_KLINE_CYCLE_WEEK     周明细文件
			///          HQD_KLINE_CYCLE_MONTH    月明细文件
			///          HQD_KLINE_CYCLE_QUARTER  月明细文件
			///          HQD_KLINE_CYCLE_YEAR     年明细文件
			///          HQD_KLINE_CYCLE_SELF     多天请求用此标记
			///</summary>
			public byte  cycle;
			/// <summary>
			/// 期货默认的是1 前复权，其他为后复权, 转为从上一年的12月31日开始复权，如果不复权的可以设置为0
			///</summary>
			public byte  cOperway;
			/// <summary>
			/// 版本号, 清除为0
			///</summary>
			public byte  ver;
			/// <summary>
			/// 请求的起始日期,如果要请求多个连续天的分钟line，参照关键方式HTM库的请求N天的方法
			///</summary>
			public int  start_day;
			/// <summary>
			/// 请求的终止日期
			///</summary>
			public int  stop_day;
			/// <summary>
			/// 返回数据的数量
			///</summary>
			public int  days;
			/// <summary>
			/// 1分钟 2小时 255 天 每天的分钟数必须相同 表示没有自定义终止日期, start_day 参照关键方式
			///</summary>
			public byte  selfcycletype;
			/// <summary>
			/// 不要乱改 设 255 默认
			///</summary>
			public byte  ucres;
			/// <summary>
			/// 如果是1分钟这n个每日的分钟数 因天而异,如果以分钟为督导单位则值是n，如果以秒为督导单位则为n*60
			///</summary>
			public ushort  selfcycle;
			/// <summary>
			/// 6 * 未使用，设置为 0
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 12)] 
			public byte[]   res;
		}
		/// <summary>
		/// 行情数据的包定义
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_MdaRec
		{
			/// <summary>
			/// 包标识
			///</summary>
			public ushort  suFlag;
			/// <summary>
			/// 数据包大小 次包尺寸=sizeof(T_MdaRec)-4(include suSize)
			///</summary>
			public ushort  suSize;
			/// <summary>
			//SHS frist buy, SHX frist sell
			/// 市场 T_MARKET
			///</summary>
			public byte  ucMkCode;
			/// <summary>
			/// 品种
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 31)] 
			public string  scode;
			/// <summary>
			/// 交易日 格式: nDay = (*p) & 0xffff; nMon = ((*p)<<16)&0xff; nYear=(*p)>>24;
			///</summary>
			public uint  uDate;
			/// <summary>
			/// 数据类型，T_HQD_MDATATYPE 这两个（HQD_DATATYPE_MDATA,HQD_DATATYPE_OBDATA）,对于HQD_ReqNextMarketData没有使用
			///</summary>
			public byte  ucType;
			/// <summary>
			/// 保留
			///</summary>
			public byte  ucRes;
			/// <summary>
			/// 数据包大小 注意，不是之前的suSize(注意数据类型，上面ucType说明)
			///</summary>
			public ushort  suRecSize;
			/// <summary>
			/// CRC32校验码
			///</summary>
			public uint  uCrc32;
			/// <summary>
			/// 注意： 对于 HQD_ReqMarketData_CB， 这个包只能当成这些返回的，T_MdaRec里面的原始数据，不能更改
			///</summary>
			public IntPtr   pData;
		}
		/// <summary>
		/// 行情请求的数据结构
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_Mda_Req
		{
			/// <summary>
			/// 股票代码|分隔
			///</summary>
			public string   smask;
			/// <summary>
			/// 起始日期 YYMMDD
			///</summary>
			public uint  uStartDate;
			/// <summary>
			/// 起始时间 HHMM
			///</summary>
			public uint  uSTartTime;
			/// <summary>
			/// 终止日期 YYMMDD
			///</summary>
			public uint  uEndDate;
			/// <summary>
			/// 终止时间 HHMM
			///</summary>
			public uint  uEndTime;
			/// <summary>
			/// 每毫秒发送的个数 小于如果超过sever负荷，将自动降低速度，--HQD_MAX_SPEED
			///</summary>
			public int  nSpeed;
			/// <summary>
			// 系统保留,必须清0
			/// 如果为1:则成交明细数据 成交细节 也反馈给客户端
			///</summary>
			public uint  usys1;
			/// <summary>
			// 系统保留,必须清0
			/// 如果为1,期权数据包中没有合约基本属性，需要另外请求
			///</summary>
			public uint  usys2;
			/// <summary>
			// 系统保留,必须清0
			/// 保留，设置为0
			///</summary>
			public uint  usys3;
		}
		/// <summary>
		/// 委托队列明细对象
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_Obotd
		{
			/// <summary>
			/// 委托匹配时间 - 年月日
			///</summary>
			public uint  uDate;
			/// <summary>
			/// 委托匹配时间 - 时分
			///</summary>
			public uint  uTime;
			/// <summary>
			/// 价格*10000
			///</summary>
			public uint  uPrice;
			/// <summary>
			/// 股数
			///</summary>
			public uint  uVolume;
		}
		/// <summary>
		/// 指数与分类关系表数据结构
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_Qxrec
		{
			/// <summary>
			/// 合约品种 ID
			///</summary>
			public int  nMarketID;
			/// <summary>
			/// 合约代码
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 28)] 
			public byte[]   scode;
			/// <summary>
			/// 格式同T_TradeDay
			///</summary>
			public int  nDate;
			/// <summary>
			/// 指标数组，里边的值以0结尾，0分类对应：上证系列的，值为 SH000001|上证指数|||||||| 1分类对应：原来深证A股 0值结尾,最大支持1024个长度
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 1024)] 
			public byte[]   sgbbq;
		}
		/// <summary>
		/// 交易日信息结构
		///</summary>
		[StructLayout(LayoutKind.Sequential,Pack = 1)]
		public struct T_TradeDay
		{
			/// <summary>
			/// 日-从1开始,闭市时间HTM计算格式:uYear=nTime[i] & 0xffff;uMon=(nTime[i]>>16 ) & 0xff; uDay=(nTime[i]>>24 )& 0xff 这样计算表格。
			///</summary>
			public byte  ucDay;
			/// <summary>
			/// 月-从1开始
			///</summary>
			public byte  ucMon;
			/// <summary>
			/// 年
			///</summary>
			public ushort  suYear;
			/// <summary>
			/// 逻辑上的市场标志
			///</summary>
			public byte  ucMarketID;
			/// <summary>
			/// 是否有效
			///          TDATE_CLOSE,//非交易日
			///          TDATE_OPEN,//交易日
			///          其他值,非法值
			///</summary>
			public byte  ucVal;
			/// <summary>
			/// 填充
			///</summary>
			[ MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)] 
			public byte[]   ucres;
		}
		/// <summary>
		/// API 回调函数类型定义
		///</summary>
		public delegate void cb_OnError(int nErrCode,int nErrSrc,IntPtr pUserParam);
		/// <summary>
		/// 函数内存由库管理，释放不用清理，回调函数中回调usize的内存 RequestRealTime(this);
		///</summary>
		public delegate void cb_OnKLineData(IntPtr pData,uint usize,IntPtr pUserParam);
		/// <summary>
		/// 行情数据回调类型定义,函数内存由库管理，释放不用清理，回调函数中回调usize的内存, 必须在回调函数中内存数据来分析，用到的所有内容，当退出 回调函数，释放内存后，就不可用。
		///</summary>
		public delegate void cb_OnMarketData(IntPtr pData,uint usize,IntPtr pUserParam);

		#region HqdApi.dll Win32 Api
		/// <summary>
		/// 返回客户端标识
		///</summary>
		/// <returns></returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ClientVer")]
		public static extern uint
			HQD_ClientVer();
		/// <summary>
		/// 初始化行情获取环境创建一个api实体对象
		///</summary>
		/// <param name="fOnError">回调错误函数</param>
		/// <param name="pUserParams">回到错误函数的第三个参数用的参数</param>
		/// <returns></returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_Create")]
		public static extern IntPtr
			HQD_Create(cb_OnError fOnError,IntPtr pUserParams);
		/// <summary>
		/// 设置代理服务器，目前支持http socket5两种。
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="sutype">HQD.h中TCP_PROXY_NONE,TCP_PROXY_SOCKET5,TCP_PROXY_HTTP </param>
		/// <param name="sip">代理服务器IP地址</param>
		/// <param name="suport">代理服务器IP端口</param>
		/// <param name="suser">用户认证的账号</param>
		/// <param name="spass">密码</param>
		/// <returns>返回处理成功或者失败标志</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_SetProxyServer")]
		public static extern byte
			HQD_SetProxyServer(IntPtr pcls,ushort sutype,string sip,ushort suport,string suser,string spass);
		/// <summary>
		/// 连接行情服务器
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="sIP">行情服务器地址</param>
		/// <param name="usPort">行情服务器端口</param>
		/// <param name="sUser">行情服务器账号，暂时无用</param>
		/// <param name="sPass">行情服务器密码，暂时无用</param>
		/// <param name="nTimeoutSec">秒为单位的连接;如果不为0，则会一直等待连接成功，超时后则强行断开连接</param>
		/// <returns>错误码参照头文件中HQD_OK, SSERR_NOINFOSVR ...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_Connect")]
		public static extern int
			HQD_Connect(IntPtr pcls,string sIP,ushort usPort,string sUser,string sPass,int nTimeoutSec);
		/// <summary>
		/// 断掉与行情服务器连接
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <returns>错误码参照头文件中HQD_OK, SSERR_NOINFOSVR ...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_DisConnect")]
		public static extern int
			HQD_DisConnect(IntPtr pcls);
		/// <summary>
		/// 判断是否处于登录状态。如果连接了行情服务器则认为处于登录状态。
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <returns>错误码参照头文件中HQD_OK, SSERR_NOINFOSVR ...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_IsLogin")]
		public static extern bool
			HQD_IsLogin(IntPtr pcls);
		/// <summary>
		/// 释放对象所使用的所有资源并且销毁
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <returns>返回处理成功或者失败标志</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_Destroy")]
		public static extern int
			HQD_Destroy(IntPtr pcls);
		/// <summary>
		/// 返回股票的分时数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="nMarket">市场标识HQD_MARKET_SH 等</param>
		/// <param name="scode">市场代码</param>
		/// <param name="ndate">日期 YYMMDD</param>
		/// <param name="outbuf">接受返回分时数据的buffer。函数运行结束之后把读到的分时数据拷贝到这里缓存 传入的数据的大小必须>=sizeof(T_KdataItem)*241  1024*7个字节</param>
		/// <param name="pnOutSize">接受返回分时的数据字节数,传入的数据为最大值 240*7</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_GetOrgKLineData")]
		public static extern int
			HQD_GetOrgKLineData(IntPtr pcls,int nMarket,string scode,int ndate,IntPtr outbuf,ref uint pnOutSize);
		/// <summary>
		/// 返回个股的除权除息数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="nMarket">市场代码</param>
		/// <param name="scode">股票代码</param>
		/// <param name="nStartDate">开始时间 YYMMDD</param>
		/// <param name="nEndDate">结束时间</param>
		/// <param name="outbuf">接受返回数据的buffer。函数运行结束之后把读到的除权除息数据拷贝到这里缓存</param>
		/// <param name="pnOutSize">接受返回数据字节吧,传入的数据为最大值(sizeof(T_Qxrec)*300.</param>
		/// <param name="pbend">如果为false。表示本次读取未完成。只有当返回数据的字节数为0字节 且返回值为HQD_OK并且本变量为true本次读取才算结束</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_GetQxData")]
		public static extern int
			HQD_GetQxData(IntPtr pcls,int nMarket,string scode,int nStartDate,int nEndDate,IntPtr outbuf,ref uint pnOutSize,ref bool pbend);
		/// <summary>
		/// 统计交易的数量
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="nMarket">市场标识HQD_MARKET_SH 等</param>
		/// <param name="nStartDate">开始时间 YYMMDD</param>
		/// <param name="nEndDate">结束时间</param>
		/// <param name="puOutDays">接受返回交易日的天数</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_CountTradeDays")]
		public static extern int
			HQD_CountTradeDays(IntPtr pcls,int nMarket,int nStartDate,int nEndDate,ref uint puOutDays);
		/// <summary>
		/// 获取交易的交易日表
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="nMarket">市场标识HQD_MARKET_SH 等</param>
		/// <param name="nStartDate">开始时间 YYMMDD</param>
		/// <param name="nEndDate">结束时间</param>
		/// <param name="OutBuf">保存交易日数据的结构，一次性函数运行会读完足够大小空间，不足就覆盖</param>
		/// <param name="puOutSize">接受返回交易日数据的字节数</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_GetTradeDates")]
		public static extern int
			HQD_GetTradeDates(IntPtr pcls,int nMarket,int nStartDate,int nEndDate,IntPtr OutBuf,ref uint puOutSize);
		/// <summary>
		/// HTM库风格的请求，请求数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="preq">K线请求结构</param>
		/// <param name="outbuf">接受数据的buffer</param>
		/// <param name="poutsize">接受返回数据的字节数(多天的数量要乘上这个数据以得到需要buffer的大小) </param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqKData")]
		public static extern int
			HQD_ReqKData(IntPtr pcls,ref T_Kline_Req preq,IntPtr outbuf,ref uint poutsize);
		/// <summary>
		/// HTM风格的请求 k线请求有回调形式提供数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="preq">K线数据请求结构</param>
		/// <param name="fonread">处理API返回的数据的回调函数</param>
		/// <param name="pUserParam">回调返回时的第三个参数</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqKData_CB")]
		public static extern int
			HQD_ReqKData_CB(IntPtr pcls,ref T_Kline_Req preq,cb_OnKLineData fonread,IntPtr pUserParam);
		/// <summary>
		/// 立即请求中止以后的数据。 HQD_ReqKData_CB请求一直等到服务器反馈停止，用户无法中止以后的数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqKData_CB_Stop")]
		public static extern int
			HQD_ReqKData_CB_Stop(IntPtr pcls);
		/// <summary>
		/// 不依赖于请求类对象准备请求数据，如果之前已经请求了数据，而没有完成 此调用会中止之前的中止。
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="preq">请求结构</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_StartReqMarketData")]
		public static extern int
			HQD_StartReqMarketData(IntPtr pcls,ref T_Mda_Req preq);
		/// <summary>
		/// 调用完HQD_StartReqMarketData()之后就可以循环调用此函数了。 每次的调用到数据返回都结束，只是读一部分数据，直到pEnd为1则读完
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="preq">请求结构</param>
		/// <param name="sOut">输出buffer</param>
		/// <param name="puOutSize">输出字节数</param>
		/// <param name="pEnd">为 true 表示数据读取已经结束</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqNextMarketData")]
		public static extern int
			HQD_ReqNextMarketData(IntPtr pcls,ref T_Mda_Req preq,ref IntPtr sOut,ref uint puOutSize,ref bool pEnd);
		/// <summary>
		/// 不依赖于HQD_StartReqMarketData() 然后调用HQD_ReqNextMarketData()的读取方式，而是由回调提供需要的读取数据
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="preq">请求结构</param>
		/// <param name="fondata">回调函数</param>
		/// <param name="pUserParam">回调函数的第三个参数</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqMarketData_CB")]
		public static extern int
			HQD_ReqMarketData_CB(IntPtr pcls,ref T_Mda_Req preq,cb_OnMarketData fondata,IntPtr pUserParam);
		/// <summary>
		/// 停止当前的行情数据。适应于HQD_ReqMarketData_CB。 对于HQD_ReqNextMarketData，如果读到数据中止标志，自己调用
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReqMarketData_CB_Stop")]
		public static extern int
			HQD_ReqMarketData_CB_Stop(IntPtr pcls);
		/// <summary>
		/// 读取市场代码表，可以成功就不用调用HQD_Connect成功到行情服务器。 如果没有连接上到行情服务器，考虑本地模式，本地模式必须设置路径
		///</summary>
		/// <param name="pcls">标识api对象的指针</param>
		/// <param name="uyear">年</param>
		/// <param name="umon">月</param>
		/// <param name="uday">日</param>
		/// <param name="sbuf">如果成功返回，则是代码表信息，可以直接用HQDQuote.Marshal.PtrToStructure 进行一次性的内存拷贝。代码表的数据结构 HQD_MARKET</param>
		/// <param name="puoutsize">表示一下sbuf的大小，如果为0，则说明失败。</param>
		/// <returns>返回成功为0。非0为错误码对照HQD.h中的定义 HQDE_OK, HQDE_FAIL...</returns>
		[DllImport ("hqdapid.dll",EntryPoint="HQD_ReadMdaCodeTab")]
		public static extern int
			HQD_ReadMdaCodeTab(IntPtr pcls,uint uyear,uint umon,uint uday,ref IntPtr sbuf,ref uint puoutsize);
		#endregion
		#endregion
	}
}
