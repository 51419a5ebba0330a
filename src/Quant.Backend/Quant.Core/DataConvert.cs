/*
 * Lenient conversions that parse a value's string form, falling back to false or zero.
 */
using System;

namespace Quant.Core
{
	/// <summary>
	/// 宽松的类型转换：空值或无法转换时为默认值
	/// </summary>
	public static class DataConvert
	{
		public static bool ToBoolean(object value)
		{
			bool result;
			// A boxed bool is returned as is; otherwise only text that parses to true, such as
			// "True", gives true.
			return value is bool b ? b : bool.TryParse(Convert.ToString(value), out result) && result;
		}

		public static decimal ToDecimal(object value)
		{
			decimal result;
			// Parsing uses the current culture, so "1,5" and "1.5" can give different results on
			// different machines.
			return decimal.TryParse(Convert.ToString(value), out result) ? result : decimal.Zero;
		}

		public static int ToInt32(object value)
		{
			int result;
			return int.TryParse(Convert.ToString(value), out result) ? result : 0;
		}
	}
}
