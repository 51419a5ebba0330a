/*
 * Account lookups built on StockApi.DoTrade: choosing a tab's account, fetching a shareholder ID
 * for a market, and syncing custom settings into GlobalCache.Cache.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Quant.Common.Models;
using Quant.Core;

namespace Quant.Services
{
	public static partial class AccountManager
	{
		/// <summary>
		/// 标签页所用的资金账号：accounts 的第一个，为空时为当前登录的账号
		/// </summary>
		public static AccountInfo GetCurrentAccount(List<AccountInfo> accounts)
		{
			return accounts != null && accounts.Count > 0 ? accounts[0] : Account;
		}

		/// <summary>
		/// 股东账号（功能号830900）：marketID 为市场ID（1 沪市、2 深市），fundID 为空时为当前账号；查不到时为空串
		/// </summary>
		public static string GetSecuID(string marketID, string fundID = "")
		{
			// fundID and marketID are inserted as given into the comma- and colon-separated
			// request text.
			DataResult result = StockApi.DoTrade("830900", string.Format("fundid:{0},market:{1}", string.IsNullOrEmpty(fundID) ? Account.FundID : fundID, marketID));
			var rows = result.IsSuccess ? StockApi.GetDataTableFromResult(result.Result).Rows : null;
			// Only the first row's secuid is used; a failed query or an empty result gives the
			// empty string.
			return rows != null && rows.Count > 0 ? rows[0]["secuid"].ToString() : string.Empty;
		}

		/// <summary>
		/// 读取资金账号（为空时为当前账号）的个性化设置（功能号830911）到 GlobalCache.Cache，服务器上已没有的从缓存中移除
		/// </summary>
		public static void GetCustomSettings(string fundID)
		{
			DataResult result = StockApi.DoTrade("830911", "fundid:" + (string.IsNullOrEmpty(fundID) ? Account.FundID : fundID));
			if (!result.IsSuccess)
			{
				LogHelper.Error("读取个性化设置失败：" + result.Error);
				return;
			}
			// If the server returns the same key twice, ToDictionary throws ArgumentException
			// before the cache is touched.
			var settings = StockApi.GetDataTableFromResult(result.Result).Rows.Cast<DataRow>().ToDictionary(p => p["key"].ToString(), p => p["value"].ToString());
			// ToList takes a snapshot of the keys to drop before any Remove, so the cache's key
			// collection is not enumerated while it changes.
			foreach (string key in GlobalCache.Cache.Keys.Where(p => !settings.ContainsKey(p)).ToList())
			{
				GlobalCache.Cache.Remove(key);
			}
			foreach (var item in settings)
			{
				GlobalCache.Cache.Set(item.Key, item.Value);
			}
		}
	}
}
