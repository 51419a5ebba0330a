/*
 * Plays an alert sound on the console.
 */
using System;

namespace Quant.Core.Utils
{
	public static class WinUtils
	{
		/// <summary>
		/// 提示音：Windows 上按频率和时长发声，其他系统向控制台输出响铃符；失败时不抛出
		/// </summary>
		public static void Beep(int frequency, int duration)
		{
			try
			{
				if (OperatingSystem.IsWindows())
				{
					Console.Beep(frequency, duration);
				}
				else
				{
					// On systems other than Windows, frequency and duration are ignored and only
					// the bell character is written.
					Console.Write('\a');
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("提示音失败", ex);
			}
		}
	}
}
