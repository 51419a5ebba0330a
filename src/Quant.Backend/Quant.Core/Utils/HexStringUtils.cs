/*
 * Converts text to and from hexadecimal using an encoding chosen by the caller.
 */
using System;
using System.Text;

namespace Quant.Core.Utils
{
	/// <summary>
	/// 文本与十六进制串互转（如个性化设置的值，避开网关参数中的逗号、冒号）
	/// </summary>
	public static class HexStringUtils
	{
		public static string StringToHex(string text, Encoding encoding)
		{
			// The output is uppercase, and null text gives an empty result; HexToString needs the
			// same encoding to get the text back.
			return Convert.ToHexString(encoding.GetBytes(text == null ? string.Empty : text));
		}

		/// <summary>
		/// 不是十六进制串时抛出 FormatException
		/// </summary>
		public static string HexToString(string hex, Encoding encoding)
		{
			return encoding.GetString(Convert.FromHexString(hex == null ? string.Empty : hex));
		}
	}
}
