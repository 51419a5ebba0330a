/*
 * Delegates through which TradeAdapter delivers each request's result: untyped, typed, or as a
 * list.
 */
using Quant.Common.Models;

namespace Quant.CTPTradeAdapter.Model
{
	/// <summary>
	/// 期货接口的应答回调，在接口的接收线程上调用
	/// </summary>
	public delegate void DataCallback(DataResult result);

	public delegate void DataCallback<T>(DataResult<T> result);

	public delegate void DataListCallback<T>(DataListResult<T> result);
}
