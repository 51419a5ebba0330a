/*
 * Credit-account queries that each read one decimal column from the first result row. A failed
 * call, an empty table or a missing column all yield zero.
 */
using Quant.Common.Models;
using Quant.Core;

namespace Quant.Services
{
	public static partial class StockManager
	{
		/// <summary>
		/// 信用账户的可用保证金（功能号830901）：moneyType 币种（0 人民币），secuID 为 market（市场ID）的股东账号，stockCode 为参照的证券；查不到时为0
		/// </summary>
		public static decimal GetAvailableMargin(string moneyType, string secuID, string market, string stockCode, string fundID)
		{
			// fundID is sent as given. An empty value is not replaced by the current account.
			DataResult result = StockApi.DoTrade("830901", string.Format("fundid:{0},moneytype:{1},secuid:{2},market:{3},stkcode:{4}", fundID, moneyType, secuID, market, stockCode));
			return GetFirstDecimal(result, "marginavl");
		}

		/// <summary>
		/// 应还的融资负债（信用资产查询，功能号330306）；普通账户或查不到时为0
		/// </summary>
		public static decimal GetPayFund(string fundID, string moneyType)
		{
			DataResult result = StockApi.DoTrade("330306", string.Format("fundid:{0},moneytype:{1}", fundID, moneyType));
			return GetFirstDecimal(result, "financedebt");
		}

		private static decimal GetFirstDecimal(DataResult result, string column)
		{
			if (!result.IsSuccess)
			{
				return decimal.Zero;
			}
			var table = StockApi.GetDataTableFromResult(result.Result);
			// Checking Columns.Contains keeps a reply without the column at zero instead of
			// letting the DataRow indexer throw.
			return table.Rows.Count > 0 && table.Columns.Contains(column) ? DataConvert.ToDecimal(table.Rows[0][column]) : decimal.Zero;
		}
	}
}
