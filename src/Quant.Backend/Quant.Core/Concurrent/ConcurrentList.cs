/*
 * Wraps a List<T> and locks on it in every member, so each single Add, Remove, Clear, count read
 * or index read happens atomically.
 */
using System.Collections;
using System.Collections.Generic;

namespace Quant.Core.Concurrent
{
	/// <summary>
	/// 线程安全的列表，枚举时遍历的是当时的副本
	/// </summary>
	public class ConcurrentList<T> : IEnumerable<T>
	{
		private readonly List<T> _list = new List<T>();

		public int Count
		{
			get { lock (_list) { return _list.Count; } }
		}

		/// <summary>
		/// Checking Count and then reading by index takes two separate locks, so another thread can
		/// remove items in between and make the index go out of range.
		/// </summary>
		public T this[int index]
		{
			get { lock (_list) { return _list[index]; } }
		}

		public void Add(T item)
		{
			lock (_list) { _list.Add(item); }
		}

		public bool Remove(T item)
		{
			lock (_list) { return _list.Remove(item); }
		}

		public void Clear()
		{
			lock (_list) { _list.Clear(); }
		}

		public IEnumerator<T> GetEnumerator()
		{
			lock (_list) { return ((IEnumerable<T>)_list.ToArray()).GetEnumerator(); }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
