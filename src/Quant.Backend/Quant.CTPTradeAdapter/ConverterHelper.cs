/*
 * Joins the side text and the offset text; for example, Buy with Close gives 买入平仓.
 */
using Quant.CTPTradeAdapter.Model;

namespace Quant.CTPTradeAdapter
{
	public static class ConverterHelper
	{
		/// <summary>
		/// 报单方向文字，如"买入开仓"
		/// </summary>
		public static string GetInsertOrderDirection(DirectionType direction, OpenCloseFlag openCloseFlag)
		{
			return (direction == DirectionType.Buy ? "买入" : "卖出") + (openCloseFlag == OpenCloseFlag.Open ? "开仓" : "平仓");
		}
	}
}
