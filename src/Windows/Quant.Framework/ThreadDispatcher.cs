using System;
using System.Windows;

namespace Quant.Framework
{
	/// <summary>
	/// 在UI线程上执行
	/// </summary>
	public static class ThreadDispatcher
	{
		/// <summary>
		/// Runs the action on the application's UI thread and waits for it; runs it in place when
		/// already on that thread or when there is no application.
		/// </summary>
		public static void Invoke(Action action)
		{
			var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				dispatcher.Invoke(action);
			}
		}
	}
}
