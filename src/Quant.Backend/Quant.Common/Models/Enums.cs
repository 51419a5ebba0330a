namespace Quant.Common.Models
{
	/// <summary>
	/// 代理服务器类型，取值与行情接口一致
	/// </summary>
	public enum ProxyType
	{
		None = 0,
		Socks5 = 1,
		Http = 2
	}

	/// <summary>
	/// 股票类型
	/// </summary>
	public enum StockType
	{
		沪市,
		深市,
		指数,
		期货,
		期权,
		港股
	}

	/// <summary>
	/// K线复权类型，名称即历史行情接口的复权参数
	/// </summary>
	public enum KdataRestoreType
	{
		不复权,
		前复权,
		后复权
	}
}
