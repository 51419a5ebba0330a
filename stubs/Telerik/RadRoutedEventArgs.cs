// Stand-in for Telerik's WPF controls: the routed event arguments of RadMenuItem.Click.
using System.Windows;

namespace Telerik.Windows
{
	public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

	public class RadRoutedEventArgs : RoutedEventArgs
	{
		public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
		{
		}

		protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
		{
			((RadRoutedEventHandler)genericHandler)(genericTarget, this);
		}
	}
}
