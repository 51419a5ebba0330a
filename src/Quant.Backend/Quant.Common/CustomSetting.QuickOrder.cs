/*
 * Quick-order settings held as JSON values. Every property goes through Get and Set, which use the
 * property's own name as the key and fall back to the default written in its getter. Load replaces
 * the cached section, and Set updates the cache and then rewrites the file. A single lock covers
 * both the cache and the file access.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quant.Core;

namespace Quant.Common
{
	/// <summary>
	/// 快速下单的设置：快捷键、快捷金额、让价、费率。保存在设置文件 settings.json 的 CustomSetting 节，
	/// 启动时读取，每次赋了新值即写回（设置文件的其余内容不变）
	/// </summary>
	public static partial class CustomSetting
	{
		private static readonly object _lock = new object();

		private static string _path;

		/// <summary>
		/// An empty cache makes every getter return its default.
		/// </summary>
		private static JObject _values = new JObject();

		static CustomSetting()
		{
			Load(Path.Combine(AppContext.BaseDirectory, "settings.json"));
		}

		/// <summary>
		/// 快捷键文字，如"Ctrl + B"，为空时不设
		/// </summary>
		public static string BuyHotKey { get { return Get(""); } set { Set(value); } }

		public static string SellHotKey { get { return Get(""); } set { Set(value); } }

		public static string FundBuyHotKey { get { return Get(""); } set { Set(value); } }

		public static string FundSellHotKey { get { return Get(""); } set { Set(value); } }

		public static string MarginBuyHotKey { get { return Get(""); } set { Set(value); } }

		public static string MarginSellHotKey { get { return Get(""); } set { Set(value); } }

		public static string HighLimitBuyKey { get { return Get(""); } set { Set(value); } }

		public static bool IsHotKeysEnabled { get { return Get(false); } set { Set(value); } }

		/// <summary>
		/// 浮动窗口显示按金额下单一行
		/// </summary>
		public static bool QuickOrderByAmt { get { return Get(true); } set { Set(value); } }

		/// <summary>
		/// 浮动窗口显示按数量下单一行
		/// </summary>
		public static bool QuickOrderByQty { get { return Get(false); } set { Set(value); } }

		/// <summary>
		/// 快捷买入金额（万元）
		/// </summary>
		public static decimal QuickBuyAmount { get { return Get(1m); } set { Set(value); } }

		/// <summary>
		/// 快捷卖出金额（万元）
		/// </summary>
		public static decimal QuickSellAmount { get { return Get(1m); } set { Set(value); } }

		/// <summary>
		/// 快捷委托的让价（%）：买入价上浮、卖出价下浮
		/// </summary>
		public static decimal QuickRebate { get { return Get(0m); } set { Set(value); } }

		/// <summary>
		/// 佣金费率
		/// </summary>
		public static decimal CommonSHTradeRate { get { return Get(0.0003m); } set { Set(value); } }

		/// <summary>
		/// 经手费、证管费等费率
		/// </summary>
		public static decimal SHStockOtherRate { get { return Get(0.0000487m); } set { Set(value); } }

		/// <summary>
		/// 过户费率
		/// </summary>
		public static decimal SHTransferRate { get { return Get(0.00001m); } set { Set(value); } }

		/// <summary>
		/// 印花税率
		/// </summary>
		public static decimal StampTax { get { return Get(0.0005m); } set { Set(value); } }

		/// <summary>
		/// 下单不弹确认框
		/// </summary>
		public static bool OrderWithoutConfirm { get { return Get(false); } set { Set(value); } }

		/// <summary>
		/// 从设置文件读取，以后的修改写回这个文件；文件或节不存在时全为默认值
		/// </summary>
		public static void Load(string path)
		{
			lock (_lock)
			{
				_path = path;
				// Reset first, so a missing file, a missing section or a parse error all leave the
				// defaults in force.
				_values = new JObject();
				try
				{
					if (File.Exists(path))
					{
						// A CustomSetting value that is not an object, such as a number, becomes
						// null through the as cast and is ignored.
						JObject values = JObject.Parse(File.ReadAllText(path))["CustomSetting"] as JObject;
						if (values != null)
						{
							_values = values;
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.Error("读取设置失败", ex);
				}
			}
		}

		/// <summary>
		/// CallerMemberName makes the key the calling property's name. For example, QuickBuyAmount
		/// reads _values["QuickBuyAmount"] and returns 1 when that key is missing or JSON null.
		/// </summary>
		private static T Get<T>(T defaultValue, [CallerMemberName] string name = null)
		{
			lock (_lock)
			{
				var token = _values[name];
				return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
			}
		}

		private static void Set<T>(T value, [CallerMemberName] string name = null)
		{
			lock (_lock)
			{
				// null is stored as JSON null, which Get reads back as the default.
				var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
				// An unchanged value writes nothing to disk.
				if (JToken.DeepEquals(_values[name], token))
				{
					return;
				}
				// The cache is updated before the write, so a failed write still leaves the new
				// value in effect until the next Load.
				_values[name] = token;
				try
				{
					// The file is read again on every write, so its other sections are kept as
					// they stand on disk. A missing file starts from an empty object.
					var json = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();
					// A deep copy goes into the file object, leaving the cached tokens untouched.
					json["CustomSetting"] = _values.DeepClone();
					File.WriteAllText(_path, json.ToString(Formatting.Indented));
				}
				catch (Exception ex)
				{
					LogHelper.Error("保存设置失败", ex);
				}
			}
		}
	}
}
