/*
 * Queries the sell type for a credit account by calling DoTrade and reducing the JSON reply to the
 * selltype of its first row.
 */
using System.Data;
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class StockApi
	{
		/// <summary>
		/// 信用账户普通卖出前查卖出方式（功能号330308）：成功时 Result 为 "1" 普通卖出、"2" 有融资负债，按卖券还款处理
		/// </summary>
		public static DataResult QueryFundSell(string secuID, string fundID, string marketID, string stockCode, string bsFlag, decimal price, decimal quantity)
		{
			// An empty fundID falls back to the logged-in account's fund ID.
			DataResult result = DoTrade("330308", string.Format("fundid:{0},secuid:{1},market:{2},stkcode:{3},bsflag:{4},price:{5},qty:{6}",
				string.IsNullOrEmpty(fundID) ? AccountManager.Account.FundID : fundID, secuID, marketID, stockCode, bsFlag, price, quantity));
			if (result.IsSuccess)
			{
				DataTable table = GetDataTableFromResult(result.Result);
				// A successful call that returns no rows is turned into a failure with a null
				// Result.
				result.IsSuccess = table.Rows.Count > 0;
				result.Result = result.IsSuccess ? table.Rows[0]["selltype"].ToString() : null;
			}
			return result;
		}
	}
}
