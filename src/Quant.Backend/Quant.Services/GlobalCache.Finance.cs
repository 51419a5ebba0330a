using System.Collections.Generic;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class GlobalCache
	{
		/// <summary>
		/// 个性化设置（AccountManager.GetCustomSettings 填写），键为设置名，值为保存的文本
		/// </summary>
		public static CacheStore Cache { get; } = new CacheStore();

		/// <summary>
		/// 融易点补单的委托，在界面线程上读写
		/// </summary>
		public static List<StockOrder> FinanceTradeOrderList { get; } = new List<StockOrder>();
	}
}
