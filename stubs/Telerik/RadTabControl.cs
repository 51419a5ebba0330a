// Stand-in for Telerik's WPF controls: RadTabControl and RadTabItem are the plain WPF TabControl and TabItem.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
	public class RadTabControl : TabControl
	{
		static RadTabControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTabControl), new FrameworkPropertyMetadata(typeof(TabControl)));
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new RadTabItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is TabItem;
		}
	}

	public class RadTabItem : TabItem
	{
		static RadTabItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTabItem), new FrameworkPropertyMetadata(typeof(TabItem)));
		}
	}
}
