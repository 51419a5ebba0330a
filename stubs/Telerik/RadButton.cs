// Stand-in for Telerik's WPF controls: RadButton is a plain WPF Button.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
	public class RadButton : Button
	{
		static RadButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadButton), new FrameworkPropertyMetadata(typeof(Button)));
		}
	}
}
