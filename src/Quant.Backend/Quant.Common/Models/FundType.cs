/*
 * Lists trading kinds with fixed numeric values, where 0 is stock.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 证券的交易品种：股票、逆回购、短期开放式基金（后两者无涨跌幅比例限制）
	/// </summary>
	public enum FundType
	{
		Stock = 0,
		Fund_Reverse = 1,
		Fund_ShortOpen = 2
	}
}
