/*
 * Reads fields from trade push messages that arrive either as JSON or as key=value;key=value text.
 * Parse picks the mode once. For JSON it keeps the outer object plus a details token taken from
 * strMsg, parsing strMsg when it holds JSON as a string; otherwise it builds a case-insensitive
 * dictionary. The typed getters all go through GetString, which in JSON mode looks the key up via
 * Find, first in details and then in the outer object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quant.Services
{
	/// <summary>
	/// 读交易推送消息的字段（格式见 StockManager）：键先在明细 strMsg 中找，再在外层找，不分大小写；
	/// 不是JSON的按 key=value;key=value 读
	/// </summary>
	internal class MessageReader
	{
		private readonly JToken _details;
		private readonly JObject _outer;
		private readonly Dictionary<string, string> _pairs;

		private MessageReader(JToken details, JObject outer, Dictionary<string, string> pairs)
		{
			_details = details;
			_outer = outer;
			_pairs = pairs;
		}

		/// <summary>
		/// 读不了时为 null
		/// </summary>
		public static MessageReader Parse(string message)
		{
			if (string.IsNullOrWhiteSpace(message))
			{
				return null;
			}
			// A top-level array is not a JObject, so it falls through to key=value parsing.
			JObject outer = ParseObject(message) as JObject;
			if (outer != null)
			{
				JToken details = outer.GetValue("strMsg", StringComparison.OrdinalIgnoreCase);
				if (details != null && details.Type == JTokenType.String)
				{
					details = ParseObject(details.ToString());
				}
				// When strMsg is missing, or is a string that is not JSON, details is null and the
				// outer object serves as details.
				return new MessageReader(details == null ? outer : details, outer, null);
			}
			Dictionary<string, string> pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string part in message.Split(';'))
			{
				int index = part.IndexOf('=');
				// index > 0 skips parts with no '=' or with an empty key; a repeated key keeps its
				// last value, so "a=1;a=2" gives a = 2.
				if (index > 0)
				{
					pairs[part.Substring(0, index).Trim()] = part.Substring(index + 1).Trim();
				}
			}
			return pairs.Count > 0 ? new MessageReader(null, null, pairs) : null;
		}

		/// <summary>
		/// 明细为数组时每项一个，为对象时即本身
		/// </summary>
		public List<MessageReader> GetItems()
		{
			List<MessageReader> items = new List<MessageReader>();
			if (_details is JArray)
			{
				// Children<JObject>() skips array entries that are not objects. Each item keeps
				// the outer object, so keys missing from the item fall back to it.
				foreach (JObject item in _details.Children<JObject>())
				{
					items.Add(new MessageReader(item, _outer, null));
				}
			}
			else if (_details is JObject && _details != _outer)
			{
				items.Add(this);
			}
			// Empty when there is no strMsg detail or the reader is in key=value mode.
			return items;
		}

		/// <summary>
		/// 嵌套的对象（可为转义的JSON字符串），没有时为 null
		/// </summary>
		public MessageReader GetObject(string key)
		{
			JToken token = Find(key);
			if (token != null && token.Type == JTokenType.String)
			{
				token = ParseObject(token.ToString());
			}
			// The nested reader has no outer object, so its lookups never fall back to the parent;
			// in key=value mode Find yields null, and so does this method.
			return token is JObject ? new MessageReader(token, null, null) : null;
		}

		/// <summary>
		/// 没有或为 null 时为 defaultValue
		/// </summary>
		public string GetString(string key, string defaultValue = null)
		{
			string value;
			if (_pairs != null)
			{
				return _pairs.TryGetValue(key, out value) ? value : defaultValue;
			}
			JToken token = Find(key);
			if (token == null || token.Type == JTokenType.Null)
			{
				return defaultValue;
			}
			JValue jValue = token as JValue;
			// Scalars are converted with the invariant culture, e.g. true becomes "True"; objects
			// and arrays come back as compact JSON text.
			return jValue != null ? Convert.ToString(jValue.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			decimal value;
			// The value is parsed as a decimal and then cast, which truncates toward zero: "12.9"
			// gives 12.
			return decimal.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : defaultValue;
		}

		public decimal GetDecimal(string key)
		{
			decimal value;
			return decimal.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : decimal.Zero;
		}

		/// <summary>
		/// 没有或读不了时为 DateTime.MinValue
		/// </summary>
		public DateTime GetDate(string key)
		{
			DateTime value;
			return DateTime.TryParse(GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : DateTime.MinValue;
		}

		private JToken Find(string key)
		{
			JObject details = _details as JObject;
			JToken token = details == null ? null : details.GetValue(key, StringComparison.OrdinalIgnoreCase);
			if (token == null && _outer != null)
			{
				token = _outer.GetValue(key, StringComparison.OrdinalIgnoreCase);
			}
			return token;
		}

		private static JToken ParseObject(string text)
		{
			text = text.Trim();
			if (!text.StartsWith("{") && !text.StartsWith("["))
			{
				return null;
			}
			try
			{
				// 日期保持原文，小数按 decimal 读
				using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
				{
					return JToken.ReadFrom(reader);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
