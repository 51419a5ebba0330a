/*
 * Keeps one shared instance per Prism event type, created the first time it is requested.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Practices.Prism.Events;

namespace Quant.Framework
{
	/// <summary>
	/// 事件聚合：每种事件一个实例
	/// </summary>
	public static class ServiceProvider
	{
		private static readonly ConcurrentDictionary<Type, EventBase> _events = new ConcurrentDictionary<Type, EventBase>();

		public static T GetEvent<T>() where T : EventBase, new()
		{
			// Under a race GetOrAdd may run the factory more than once, but every caller receives
			// the single stored instance.
			return (T)_events.GetOrAdd(typeof(T), t => new T());
		}
	}
}
