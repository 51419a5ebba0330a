/*
 * Carries a success flag, error text and a typed result, the same shape as DataResult<T>.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 带结果对象的调用结果，如下单返回的委托
	/// </summary>
	public class GenericResult<T>
	{
		public bool IsSuccess { get; set; }

		public string Error { get; set; }

		public T Result { get; set; }
	}
}
