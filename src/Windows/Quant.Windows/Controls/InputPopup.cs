using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Quant.Windows.Controls
{
	/// <summary>
	/// 输入弹出框：打开时焦点进入里面的输入控件，Esc或回车关闭，点在外面也关闭
	/// </summary>
	public class InputPopup : System.Windows.Controls.Primitives.Popup
	{
		public InputPopup()
		{
			StaysOpen = false;
			// handledEventsToo: the input inside may handle Enter itself (e.g. picking a suggestion).
			AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
		}

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			var child = Child;
			if (child != null)
			{
				// The popup's window must be shown before its content can take focus.
				Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					if (!child.Focus())
					{
						child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
					}
				}));
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape || e.Key == Key.Enter)
			{
				IsOpen = false;
			}
		}
	}
}
