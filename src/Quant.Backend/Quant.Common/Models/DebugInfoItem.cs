/*
 * Holds one debug message together with its time.
 */
using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 调试信息
	/// </summary>
	public class DebugInfoItem : BaseEntity
	{
		public DateTime Time { get; set; }

		public string Content { get; set; }
	}
}
