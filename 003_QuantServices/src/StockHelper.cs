using System;

namespace Quant.Services
{
	public static class StockHelper
	{
		public static DateTime Now
		{
			get { return DateTime.Now; }
		}

		/// <summary>
		/// 交易类型文字：bsFlag 为 B、S，creditType 为 0 普通、1 融资融券、2 还款还券；bsFlag 不是 B、S 时为 defaultText
		/// </summary>
		public static string GetTradeType(string bsFlag, string defaultText, string creditType)
		{
			bool isBuy = string.Equals(bsFlag, "B", StringComparison.OrdinalIgnoreCase);
			if (!isBuy && !string.Equals(bsFlag, "S", StringComparison.OrdinalIgnoreCase))
			{
				return defaultText;
			}
			switch (creditType)
			{
				case "1":
					return isBuy ? "融资买入" : "融券卖出";
				case "2":
					return isBuy ? "买券还券" : "卖券还款";
				default:
					return isBuy ? "买入" : "卖出";
			}
		}

		/// <summary>
		/// 期权交易类型文字；备兑业务把 coveredText 设为"备兑"，撤单在后面加"撤单"
		/// </summary>
		public static string GetOptionTradeType(string business, bool isWithdraw, ref string coveredText)
		{
			string text;
			switch (business)
			{
				case "OPB":
					text = "买入开仓";
					break;
				case "OPS":
					text = "卖出开仓";
					break;
				case "OCB":
					text = "买入平仓";
					break;
				case "OCS":
					text = "卖出平仓";
					break;
				case "CVO":
					coveredText = "备兑";
					text = "卖出开仓";
					break;
				case "CVC":
					coveredText = "备兑";
					text = "买入平仓";
					break;
				case "OEX":
					text = "行权";
					break;
				default:
					text = business ?? string.Empty;
					break;
			}
			return isWithdraw ? text + "撤单" : text;
		}

		/// <summary>
		/// 价格保留 digits 位小数（四舍五入）
		/// </summary>
		public static decimal GetPrice(decimal price, int digits)
		{
			return Math.Round(price, digits, MidpointRounding.AwayFromZero);
		}
	}
}
