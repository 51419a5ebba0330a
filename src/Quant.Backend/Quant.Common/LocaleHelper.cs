/*
 * Looks up interface text by key in a key=value file that is read once, on first use, and formats
 * the text with the caller's arguments. If reading fails with an IOException, the error is logged
 * and the table stays empty, so every lookup then returns its key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quant.Core;

namespace Quant.Common
{
	/// <summary>
	/// 界面文字：程序目录下 Strings.zh-CN.txt，每行 key=value（UTF-8，# 开头为注释，值中 \n 为换行）
	/// </summary>
	public static class LocaleHelper
	{
		/// <summary>
		/// Lazy waits until the first GetString call to read the file and, in its default
		/// thread-safe mode, runs Load only once.
		/// </summary>
		private static readonly Lazy<Dictionary<string, string>> _strings = new Lazy<Dictionary<string, string>>(Load);

		/// <summary>
		/// 取 key 的文字并以 args 填入 {0}、{1}…；没有该 key 时返回 key 本身
		/// </summary>
		public static string GetString(string key, params object[] args)
		{
			string text;
			if (key == null || !_strings.Value.TryGetValue(key, out text))
			{
				return key;
			}
			if (args == null || args.Length == 0)
			{
				return text;
			}
			try
			{
				return string.Format(text, args);
			}
			catch (FormatException ex)
			{
				// A malformed pattern, or a placeholder past the end of args, such as {2} with two
				// args, falls back to the unformatted text.
				LogHelper.Error("文字格式错误：" + key, ex);
				return text;
			}
		}

		private static Dictionary<string, string> Load()
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			string path = Path.Combine(AppContext.BaseDirectory, "Strings.zh-CN.txt");
			try
			{
				foreach (string line in File.ReadAllLines(path))
				{
					int index = line.IndexOf('=');
					// Requiring index > 0 skips lines with no '=' and lines with an empty key. For
					// "title = Orders " the key is "title" and the value is "Orders". A later
					// duplicate key overwrites the earlier one.
					if (index > 0 && !line.StartsWith("#"))
					{
						strings[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim().Replace("\\n", "\n");
					}
				}
			}
			catch (IOException ex)
			{
				LogHelper.Error("读取文字文件失败：" + path, ex);
			}
			return strings;
		}
	}
}
