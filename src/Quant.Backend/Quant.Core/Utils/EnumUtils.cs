/*
 * Parses an enum value from text.
 */
using System;

namespace Quant.Core.Utils
{
	public static class EnumUtils
	{
		/// <summary>
		/// 由名称（不分大小写）或数值得到枚举值，都不是时为默认值
		/// </summary>
		public static T GetEnum<T>(string text) where T : struct, Enum
		{
			T value;
			// IsDefined rejects numbers that have no named member, such as "99" for
			// StrategyTypeEnum, which TryParse alone would accept.
			if (!string.IsNullOrWhiteSpace(text) && Enum.TryParse(text.Trim(), true, out value) && Enum.IsDefined(typeof(T), value))
			{
				return value;
			}
			return default(T);
		}
	}
}
