using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Quant.Common.Models;

namespace Quant.Common
{
	/// <summary>
	/// 程序设置，启动时从程序目录下的 settings.json 读取，属性名即设置项名
	/// </summary>
	public static class ProfileSetting
	{
		/// <summary>
		/// 行情服务器列表
		/// </summary>
		public static List<ServerInfo> MarketServers { get; set; } = new List<ServerInfo>();

		public static string MarketUser { get; set; }

		public static string MarketPassword { get; set; }

		static ProfileSetting()
		{
			Load(Path.Combine(AppContext.BaseDirectory, "settings.json"));
		}

		public static void Load(string path)
		{
			if (!File.Exists(path))
			{
				return;
			}
			var json = JObject.Parse(File.ReadAllText(path));
			foreach (var property in typeof(ProfileSetting).GetProperties(BindingFlags.Public | BindingFlags.Static))
			{
				var token = json[property.Name];
				if (token != null)
				{
					property.SetValue(null, token.ToObject(property.PropertyType));
				}
			}
		}
	}
}
