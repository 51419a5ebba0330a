/*
 * Pairs a futures reply's numeric error ID with its message text.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 期货应答的错误
	/// </summary>
	public class FuturesError
	{
		public int ErrorID { get; set; }

		public string ErrorMsg { get; set; }
	}
}
