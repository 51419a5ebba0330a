/*
 * Json.NET helpers for reading and writing objects.
 */
using System;
using Newtonsoft.Json;

namespace Quant.Core.Utils
{
	public static class Serializer
	{
		/// <summary>
		/// 解析JSON，失败时记日志并返回默认值
		/// </summary>
		public static T ParseJson<T>(string json)
		{
			// Null, empty or whitespace input returns the default without logging; only JSON that
			// fails to parse is logged.
			if (string.IsNullOrWhiteSpace(json))
			{
				return default(T);
			}
			try
			{
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析JSON失败", ex);
				return default(T);
			}
		}

		public static string ToJson(object value)
		{
			// Uses Json.NET default settings, so null members are written unless a property
			// attribute says otherwise.
			return JsonConvert.SerializeObject(value);
		}
	}
}
