/*
 * Runs actions on the thread pool and logs any exception they throw, so the returned task
 * completes without faulting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quant.Core
{
	/// <summary>
	/// 后台任务，异常写日志
	/// </summary>
	public static class TaskHelper
	{
		public static Task Run(Action action)
		{
			return Task.Run(() => Execute(action));
		}

		/// <summary>
		/// 取消同一个 cts 下尚未开始的上一个任务，再以新的 cts 运行
		/// </summary>
		public static Task Run(Action action, ref CancellationTokenSource cts)
		{
			if (cts != null)
			{
				// Cancelling stops the earlier task only if it has not started yet; a running
				// action is never interrupted, because it does not read the token.
				cts.Cancel();
			}
			cts = new CancellationTokenSource();
			return Task.Run(() => Execute(action), cts.Token);
		}

		private static void Execute(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				LogHelper.Error("后台任务异常", ex);
			}
		}
	}
}
