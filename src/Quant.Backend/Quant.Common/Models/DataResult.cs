/*
 * Provides untyped and typed call results. Both carry IsSuccess and Error and differ only in
 * whether Result is object or T.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 调用结果：成功与否、错误信息，及应答的内容（网关应答的文本、期货接口的查询结果等）
	/// </summary>
	public class DataResult
	{
		public bool IsSuccess { get; set; }

		public string Error { get; set; }

		public object Result { get; set; }
	}

	/// <summary>
	/// 带类型的调用结果
	/// </summary>
	public class DataResult<T>
	{
		public bool IsSuccess { get; set; }

		public string Error { get; set; }

		public T Result { get; set; }
	}
}
