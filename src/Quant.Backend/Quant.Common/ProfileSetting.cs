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

		/// <summary>
		/// 启动时登录的资金账号
		/// </summary>
		public static string FundID { get; set; }

		public static string FundPassword { get; set; }

		/// <summary>
		/// 融易点标签页的策略号
		/// </summary>
		public static int FinanceTradeStrategyNo { get; set; }

		/// <summary>
		/// 交易网关列表，依次尝试
		/// </summary>
		public static List<ServerInfo> TradeServers { get; set; } = new List<ServerInfo>();

		public static string TradeUser { get; set; }

		public static string TradePassword { get; set; }

		/// <summary>
		/// 期货交易前置列表，OrgID 为期货公司代码
		/// </summary>
		public static List<ServerInfo> FuturesServers { get; set; } = new List<ServerInfo>();

		/// <summary>
		/// 期货账号
		/// </summary>
		public static string FuturesUser { get; set; }

		/// <summary>
		/// 期货账号的密码：以 AccountPrivateKey 的公钥RSA加密（PKCS#1 v1.5）后的Base64
		/// </summary>
		public static string FuturesSecret { get; set; }

		/// <summary>
		/// 解密期货密码的RSA私钥（PEM，或 .NET 的 XML 格式）
		/// </summary>
		public static string AccountPrivateKey { get; set; }

		/// <summary>
		/// 期货穿透式认证的认证码，为空时不认证
		/// </summary>
		public static string CTPAuthCode { get; set; }

		public static string CTPProductInfo { get; set; }

		/// <summary>
		/// 数据目录（期货接口的本地文件等），默认程序目录下的 data
		/// </summary>
		public static string DataDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");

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
