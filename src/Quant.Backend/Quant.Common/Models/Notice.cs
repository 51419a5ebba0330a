/*
 * Holds a notice's title, content and publish date.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 公告、交易提醒
	/// </summary>
	public class Notice : BaseEntity
	{
		public string Title { get; set; }

		public string Content { get; set; }

		public DateTime PublishDate { get; set; }
	}
}
