using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 批量下单、撤单的结果：每笔失败一条错误，全部成功时 IsSuccess 为 true
	/// </summary>
	public class TradeResult
	{
		public bool IsSuccess
		{
			get { return Errors.Count == 0; }
		}

		public List<string> Errors { get; } = new List<string>();

		/// <summary>
		/// 已受理的委托（拆单时每笔一条）
		/// </summary>
		public List<StockOrder> Orders { get; } = new List<StockOrder>();
	}
}
