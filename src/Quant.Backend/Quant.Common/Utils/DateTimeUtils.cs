/*
 * Builds DateTime values from integer date and time fields.
 */
using System;

namespace Quant.Common.Utils
{
	public static class DateTimeUtils
	{
		/// <summary>
		/// 由日期(yyyyMMdd)和时间(HHmmss)得到时间
		/// </summary>
		public static DateTime GetDateTime(int date, int time)
		{
			// Time 93005 splits into 9, 30 and 5, since the hour has no leading zero; invalid
			// parts throw ArgumentOutOfRangeException.
			return new DateTime(date / 10000, date / 100 % 100, date % 100, time / 10000, time / 100 % 100, time % 100);
		}
	}
}
