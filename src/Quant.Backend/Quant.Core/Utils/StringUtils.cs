/*
 * Text helpers for pulling a value out of key-value lists and for testing numeric strings.
 */
using System;
using System.Globalization;

namespace Quant.Core.Utils
{
	public static class StringUtils
	{
		/// <summary>
		/// 从形如 key=value;key2=value2 的文本中取 key 的值：key 之后跳过空白须是 assign，值到下一个 separator
		/// （没有则到末尾）为止并去掉首尾空白；key 前面是字母、数字或下划线的不算（如 substrategytype 不是 strategytype）。
		/// 找不到时返回空串。
		/// </summary>
		public static string GetQueryParam(string text, string key, string separator, string assign, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			int index = text.IndexOf(key, comparison);
			while (index >= 0)
			{
				int start = index + key.Length;
				// Whitespace between the key and assign is skipped, so "type = 2" matches, while a
				// key followed by other text, as in "typeA=1", is passed over.
				while (start < text.Length && char.IsWhiteSpace(text[start]))
				{
					start++;
				}
				// A hit preceded by a letter, digit or underscore is skipped and the search
				// continues after it; for example, key "type" in "subtype=1;type=2" skips the
				// first hit and returns "2".
				bool isWord = index > 0 && (char.IsLetterOrDigit(text[index - 1]) || text[index - 1] == '_');
				if (!isWord && string.Compare(text, start, assign, 0, assign.Length, comparison) == 0)
				{
					start += assign.Length;
					// The separator search starts after the assign and uses the same case rule as
					// the key search.
					int end = text.IndexOf(separator, start, comparison);
					return (end < 0 ? text.Substring(start) : text.Substring(start, end - start)).Trim();
				}
				index = text.IndexOf(key, index + key.Length, comparison);
			}
			return string.Empty;
		}

		/// <summary>
		/// 是不是一个数（可带符号、小数点），如"5"、"-1.5"；空串不是
		/// </summary>
		public static bool IsNumeric(string text)
		{
			decimal value;
			// Uses the invariant culture with Float style, so "1.5" and "1e3" pass but "1,000"
			// does not.
			return !string.IsNullOrWhiteSpace(text) && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
