/*
 * Holds a bindable code and side filter for a named list and tests rows against it.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 委托、成交列表的筛选条件，Name 为列表名（Order、Deal）
	/// </summary>
	public class FilterOption : NotifyEntity
	{
		private string _stockCode;
		private string _bsFlag;

		public FilterOption(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public string StockCode
		{
			get { return _stockCode; }
			set { Set(ref _stockCode, value); }
		}

		/// <summary>
		/// B、S，空为全部
		/// </summary>
		public string BsFlag
		{
			get { return _bsFlag; }
			set { Set(ref _bsFlag, value); }
		}

		public bool IsMatch(string stockCode, string bsFlag)
		{
			// Code matching is a substring test, so the filter "600" matches "600519". An empty
			// code or side matches every row. A row with a null code passes only when the code
			// filter is empty.
			return (string.IsNullOrEmpty(StockCode) || stockCode != null && stockCode.Contains(StockCode)) && (string.IsNullOrEmpty(BsFlag) || BsFlag == bsFlag);
		}
	}
}
