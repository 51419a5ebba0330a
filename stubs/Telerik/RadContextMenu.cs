// Stand-in for Telerik's WPF controls: RadContextMenu and RadMenuItem are the plain WPF ContextMenu and MenuItem.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
	public class RadContextMenu : ContextMenu
	{
		/// <summary>
		/// Attached as RadContextMenu.ContextMenu: becomes the element's own ContextMenu.
		/// </summary>
		public static new readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
			"ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

		static RadContextMenu()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadContextMenu), new FrameworkPropertyMetadata(typeof(ContextMenu)));
		}

		public static RadContextMenu GetContextMenu(UIElement element)
		{
			return (RadContextMenu)element.GetValue(ContextMenuProperty);
		}

		public static void SetContextMenu(UIElement element, RadContextMenu value)
		{
			element.SetValue(ContextMenuProperty, value);
		}

		private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var element = d as FrameworkElement;
			if (element != null)
			{
				element.ContextMenu = (ContextMenu)e.NewValue;
			}
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new RadMenuItem();
		}
	}

	public class RadMenuItem : MenuItem
	{
		/// <summary>
		/// Raised on a click with RadRoutedEventArgs.
		/// </summary>
		public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
			"Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

		static RadMenuItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadMenuItem), new FrameworkPropertyMetadata(typeof(MenuItem)));
		}

		public new event RadRoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		protected override void OnClick()
		{
			base.OnClick();
			RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
		}
	}
}
