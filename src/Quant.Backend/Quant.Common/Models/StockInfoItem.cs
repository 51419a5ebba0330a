/*
 * Describes a security and derives its trading rules from its market and code: STAR status, repo
 * kind, minimum lot, quantity unit and margin eligibility. FundType asks MarketManager whether the
 * code is a reverse repo, and the other rules build on that answer and on code prefixes.
 */
using Quant.Services;

namespace Quant.Common.Models
{
	/// <summary>
	/// 证券信息
	/// </summary>
	public class StockInfoItem
	{
		/// <summary>
		/// 市场：SH、SZ、CFFEX...
		/// </summary>
		public string Market { get; set; }

		/// <summary>
		/// 市场ID：1 SH、2 SZ、3 CFFEX...
		/// </summary>
		public string MarketID { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		public StockType StockType { get; set; }

		/// <summary>
		/// 价格小数位数
		/// </summary>
		public int PriceDigits { get; set; }

		/// <summary>
		/// 科创板：沪市688、689开头
		/// </summary>
		public bool IsKCStock
		{
			// Code stands in for a null StockCode with an empty string. SH 688001 counts as STAR,
			// but the same code on SZ doesn't.
			get { return Market == "SH" && (Code.StartsWith("688") || Code.StartsWith("689")); }
		}

		public FundType FundType
		{
			get { return MarketManager.IsReverseRepurchase(StockCode, Market) ? FundType.Fund_Reverse : FundType.Stock; }
		}

		/// <summary>
		/// 最小委托数量：沪市逆回购1000张、深市10张，债券10张，科创板200股，其余100
		/// </summary>
		public decimal MinQuantity
		{
			get
			{
				// The repo check comes first, so a repo code is never sized as a bond or stock.
				// When MarketManager reports no repo, SH 110001 gives 10, SH 688001 gives 200 and
				// SH 600000 gives 100.
				if (FundType == FundType.Fund_Reverse)
				{
					return Market == "SH" ? 1000 : 10;
				}
				return IsBond ? 10 : IsKCStock ? 200 : 100;
			}
		}

		/// <summary>
		/// 数量单位：逆回购、债券为张，基金为份，其余为股
		/// </summary>
		public string UnitName
		{
			// The fund test runs only when the code is neither repo nor bond. The prefixes don't
			// overlap: SH funds start with 5 and SZ funds with 15, 16 or 18.
			get { return FundType == FundType.Fund_Reverse || IsBond ? "张" : IsFund ? "份" : "股"; }
		}

		/// <summary>
		/// 可融资买入：沪深两市的股票和基金
		/// </summary>
		public bool AllowFinance
		{
			// This requires StockType 沪市 or 深市, no repo and no bond prefix. IsFund isn't
			// consulted, so SH 510300 qualifies when its StockType is 沪市.
			get { return (StockType == StockType.沪市 || StockType == StockType.深市) && FundType == FundType.Stock && !IsBond; }
		}

		/// <summary>
		/// 可融券卖出，与可融资相同
		/// </summary>
		public bool AllowMargin
		{
			get { return AllowFinance; }
		}

		private string Code
		{
			// An empty string for null keeps the prefix tests from throwing.
			get { return StockCode == null ? string.Empty : StockCode; }
		}

		/// <summary>
		/// 债券：沪市01-02、10-13开头，深市10-12开头
		/// </summary>
		private bool IsBond
		{
			get
			{
				// A code shorter than two characters gets an empty prefix and never counts as a
				// bond.
				var prefix = Code.Length >= 2 ? Code.Substring(0, 2) : string.Empty;
				return Market == "SH" && (prefix == "01" || prefix == "02" || prefix == "10" || prefix == "11" || prefix == "12" || prefix == "13")
					|| Market == "SZ" && (prefix == "10" || prefix == "11" || prefix == "12");
			}
		}

		/// <summary>
		/// 基金：沪市5开头，深市15、16、18开头
		/// </summary>
		private bool IsFund
		{
			// && binds tighter than ||, so each market's test is evaluated on its own.
			get { return Market == "SH" && Code.StartsWith("5") || Market == "SZ" && (Code.StartsWith("15") || Code.StartsWith("16") || Code.StartsWith("18")); }
		}
	}
}
