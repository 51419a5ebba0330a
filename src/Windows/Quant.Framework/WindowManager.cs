using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Quant.Framework
{
	/// <summary>
	/// 消息框、确认框和按名字保存的弹出窗口
	/// </summary>
	public static class WindowManager
	{
		/// <summary>
		/// Open windows by name; touched on the UI thread only.
		/// </summary>
		private static readonly Dictionary<string, Popup> _windows = new Dictionary<string, Popup>();

		/// <summary>
		/// 提示框，可在任何线程调用
		/// </summary>
		public static void ShowMessage(string message, string title = "提示")
		{
			ThreadDispatcher.Invoke(() =>
			{
				var owner = GetOwner();
				if (owner != null)
				{
					MessageBox.Show(owner, message, title);
				}
				else
				{
					MessageBox.Show(message, title);
				}
			});
		}

		/// <summary>
		/// 多条消息，一行一条
		/// </summary>
		public static void ShowMessage(IEnumerable<string> messages)
		{
			ShowMessage(string.Join(Environment.NewLine, messages));
		}

		/// <summary>
		/// 确认框，可在任何线程调用；delayClose大于0时到时按取消关闭
		/// </summary>
		public static bool Confirm(string message, string title = "确认", int delayClose = 0)
		{
			var result = false;
			ThreadDispatcher.Invoke(() =>
			{
				var window = new ConfirmWindow(message, title, delayClose);
				var owner = GetOwner();
				if (owner != null)
				{
					window.Owner = owner;
				}
				else
				{
					window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				result = window.ShowDialog() == true;
			});
			return result;
		}

		/// <summary>
		/// 按名字取已打开的窗口，没有时为null
		/// </summary>
		public static Popup GetWindow(string name)
		{
			Popup window;
			_windows.TryGetValue(name, out window);
			return window;
		}

		/// <summary>
		/// 按名字取已打开的窗口，没有时新建；标题和大小按参数设置。新窗口在返回前已登记，
		/// 所以它的内容在构造时就能用GetWindow找到它。
		/// </summary>
		public static Popup GetOrCreateWindow(string name, string title, double width, double height)
		{
			var window = GetWindow(name);
			if (window == null)
			{
				window = new Popup { WindowStartupLocation = WindowStartupLocation.CenterOwner };
				var owner = GetOwner();
				if (owner != null)
				{
					window.Owner = owner;
				}
				else
				{
					window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				window.Closed += (s, e) => _windows.Remove(name);
				_windows[name] = window;
			}
			window.Title = title;
			window.Width = width;
			window.Height = height;
			return window;
		}

		public static void CloseWindow(string name)
		{
			var window = GetWindow(name);
			if (window != null)
			{
				window.Close();
			}
		}

		private static Window GetOwner()
		{
			var app = Application.Current;
			if (app == null)
			{
				return null;
			}
			return app.Windows.OfType<Window>().Where(p => p.IsActive).DefaultIfEmpty(app.MainWindow).First();
		}
	}
}
