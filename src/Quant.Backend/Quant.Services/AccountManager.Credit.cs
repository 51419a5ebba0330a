/*
 * Decides whether a fund account is a credit account.
 */
using Quant.Common.Models;

namespace Quant.Services
{
	public static partial class AccountManager
	{
		/// <summary>
		/// 是否信用账户：fundID 为空或为当前账号时看登录时的信用标志，否则查资金（功能号100002 的 creditflag）
		/// </summary>
		public static bool IsCreditAccount(string fundID)
		{
			if (string.IsNullOrEmpty(fundID) || fundID == Account.FundID)
			{
				return Account.IsCreditAccount;
			}
			DataResult result = StockApi.DoTrade("100002", "fundid:" + fundID);
			var rows = result.IsSuccess ? StockApi.GetDataTableFromResult(result.Result).Rows : null;
			// A failed query, an empty result and any creditflag other than "1" all give false.
			return rows != null && rows.Count > 0 && rows[0]["creditflag"].ToString() == "1";
		}
	}
}
