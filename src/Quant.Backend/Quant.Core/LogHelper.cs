/*
 * Writes timestamped ERROR, INFO and DEBUG lines to the console and to a daily file. All three
 * public methods route through Write. Write formats the line before taking the lock, then writes
 * it to the console and the file inside the lock, so lines from different threads do not
 * interleave.
 */
using System;
using System.IO;

namespace Quant.Core
{
	/// <summary>
	/// 日志：写入程序目录下 logs/yyyyMMdd.log，并输出到控制台
	/// </summary>
	public static class LogHelper
	{
		private static readonly object _lock = new object();

		/// <summary>
		/// 是否输出调试日志（环境变量 QUANT_DEBUG=1 打开）
		/// </summary>
		public static bool IsDebug { get; set; } = Environment.GetEnvironmentVariable("QUANT_DEBUG") == "1";

		public static void Error(string message, Exception ex = null)
		{
			Write("ERROR", ex == null ? message : message + Environment.NewLine + ex);
		}

		public static void Info(string message)
		{
			Write("INFO", message);
		}

		public static void Debug(string message)
		{
			if (IsDebug)
			{
				Write("DEBUG", message);
			}
		}

		private static void Write(string level, string message)
		{
			var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			lock (_lock)
			{
				Console.WriteLine(line);
				try
				{
					// An IOException only skips the file write; the console line has already been
					// written.
					var dir = Path.Combine(AppContext.BaseDirectory, "logs");
					Directory.CreateDirectory(dir);
					// The file name uses a second DateTime.Now read, so a line stamped just before
					// midnight can land in the next day's file.
					File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
