/*
 * Wraps a ConcurrentDictionary as a key-value store that several threads can read and write at
 * once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 线程安全的键值缓存，如个性化设置
	/// </summary>
	public class CacheStore
	{
		private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

		public ICollection<string> Keys
		{
			get { return _items.Keys; }
		}

		/// <summary>
		/// 没有时为 null
		/// </summary>
		public object Get(string key)
		{
			object value;
			// A null or missing key returns null instead of throwing, so callers can't tell a
			// missing key from one stored with a null value.
			return key != null && _items.TryGetValue(key, out value) ? value : null;
		}

		public void Set(string key, object value)
		{
			_items[key] = value;
		}

		public void Remove(string key)
		{
			object value;
			// Removing a key that isn't present does nothing.
			_items.TryRemove(key, out value);
		}
	}
}
