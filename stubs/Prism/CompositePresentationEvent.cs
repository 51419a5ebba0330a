// Stand-in for Prism 4's CompositePresentationEvent<T>: only the members the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
	public enum ThreadOption
	{
		PublisherThread,
		UIThread,
		BackgroundThread
	}

	public class SubscriptionToken
	{
	}

	/// <summary>
	/// The base of every event; one instance per event type is handed out by the program.
	/// </summary>
	public abstract class EventBase
	{
	}

	/// <summary>
	/// Subscribers get each published payload that passes their filter: on the publisher's thread,
	/// on the thread pool (BackgroundThread), or posted to the SynchronizationContext that was
	/// current when they subscribed (UIThread; the publisher's thread when there was none).
	/// Subscribers are always held strongly.
	/// </summary>
	public class CompositePresentationEvent<TPayload> : EventBase
	{
		private class Subscription
		{
			public SubscriptionToken Token;
			public Action<TPayload> Action;
			public Predicate<TPayload> Filter;
			public ThreadOption Option;
			public SynchronizationContext Context;
		}

		private readonly List<Subscription> _subscriptions = new List<Subscription>();

		public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
		{
			var subscription = new Subscription
			{
				Token = new SubscriptionToken(),
				Action = action,
				Filter = filter,
				Option = threadOption,
				Context = threadOption == ThreadOption.UIThread ? SynchronizationContext.Current : null
			};
			lock (_subscriptions)
			{
				_subscriptions.Add(subscription);
			}
			return subscription.Token;
		}

		public void Unsubscribe(Action<TPayload> action)
		{
			lock (_subscriptions)
			{
				_subscriptions.RemoveAll(p => p.Action == action);
			}
		}

		public void Publish(TPayload payload)
		{
			List<Subscription> subscriptions;
			lock (_subscriptions)
			{
				subscriptions = _subscriptions.ToList();
			}
			foreach (var subscription in subscriptions)
			{
				if (subscription.Filter != null && !subscription.Filter(payload))
				{
					continue;
				}
				var action = subscription.Action;
				if (subscription.Option == ThreadOption.BackgroundThread)
				{
					ThreadPool.QueueUserWorkItem(_ => action(payload));
				}
				else if (subscription.Context != null)
				{
					subscription.Context.Post(_ => action(payload), null);
				}
				else
				{
					action(payload);
				}
			}
		}
	}
}
