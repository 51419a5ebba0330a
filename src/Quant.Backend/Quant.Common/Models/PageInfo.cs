/*
 * Tracks paging for a list. The page count is derived from TotalCount and PageSize, and GoTo
 * clamps a requested page before handing it to the callback.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 分页：PageIndex 从0开始；查询时填写 TotalCount，翻页时调用 pageChanged（参数为新页码）
	/// </summary>
	public class PageInfo : NotifyEntity
	{
		private readonly Action<int> _pageChanged;
		private int _pageIndex;
		private int _totalCount;

		public PageInfo(int pageSize) : this(pageSize, null)
		{
		}

		public PageInfo(int pageSize, Action<int> pageChanged)
		{
			// A size of 0 or less becomes 1, so PageCount never divides by zero.
			PageSize = pageSize > 0 ? pageSize : 1;
			_pageChanged = pageChanged;
		}

		public int PageSize { get; }

		public int PageIndex
		{
			get { return _pageIndex; }
			// Negative values clamp to 0. The upper bound is applied only in GoTo.
			set { Set(ref _pageIndex, Math.Max(value, 0)); }
		}

		/// <summary>
		/// 总记录数
		/// </summary>
		public int TotalCount
		{
			get { return _totalCount; }
			set
			{
				Set(ref _totalCount, value);
				// PageCount is derived from TotalCount, so its bindings must be notified too.
				RaisePropertyChanged("PageCount");
			}
		}

		public int PageCount
		{
			// This is ceiling division: 45 records at 20 per page give (45+19)/20 = 3 pages, and 0
			// records still give 1.
			get { return Math.Max((TotalCount + PageSize - 1) / PageSize, 1); }
		}

		/// <summary>
		/// 翻到某页：有翻页回调时交给回调（由它设置页码并重新查询），否则只设置页码
		/// </summary>
		public void GoTo(int pageIndex)
		{
			// With 3 pages, a request for 7 becomes 2 and a request for -1 becomes 0.
			pageIndex = Math.Max(Math.Min(pageIndex, PageCount - 1), 0);
			if (_pageChanged != null)
			{
				_pageChanged(pageIndex);
			}
			else
			{
				PageIndex = pageIndex;
			}
		}
	}
}
