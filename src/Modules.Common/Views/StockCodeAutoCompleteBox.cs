/*
 * A text box that suggests up to ten stocks from StockDictionary.Search in a popup list below it
 * as the user types. OnTextChanged runs the search and opens the popup. The key handler moves
 * through the list, and Enter or a click on an item calls Pick, which sets SelectedStock and
 * writes that stock's code back into the box. The code is written under _isSettingText, so writing
 * it does not start another search. Typing alone never changes SelectedStock.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Quant.Common.Models;
using Quant.Services;

namespace Quant.Modules.Common.Views
{
	/// <summary>
	/// 证券代码输入框：输入时从证券字典提示匹配的证券，方向键选择，回车或点击选中
	/// </summary>
	public class StockCodeAutoCompleteBox : TextBox
	{
		/// <summary>
		/// 最多提示的证券数
		/// </summary>
		private const int MAX_SUGGESTIONS = 10;

		/// <summary>
		/// Bound two-way by default. A change from outside shows the new stock's code, or empties
		/// the box when the value is null.
		/// </summary>
		public static readonly DependencyProperty SelectedStockProperty = DependencyProperty.Register(
			"SelectedStock", typeof(StockInfoItem), typeof(StockCodeAutoCompleteBox),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedStockChanged));

		/// <summary>
		/// 选中的证券
		/// </summary>
		public StockInfoItem SelectedStock
		{
			get { return (StockInfoItem)GetValue(SelectedStockProperty); }
			set { SetValue(SelectedStockProperty, value); }
		}

		private readonly ListBox _list;

		private readonly Popup _popup;

		/// <summary>
		/// Set while the text is written from SelectedStock, so that no search runs for it.
		/// </summary>
		private bool _isSettingText;

		static StockCodeAutoCompleteBox()
		{
			// Takes the TextBox style key, so the box gets the default TextBox look.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StockCodeAutoCompleteBox), new FrameworkPropertyMetadata(typeof(TextBox)));
		}

		public StockCodeAutoCompleteBox()
		{
			// Each line shows code and name; the lines never take focus from the box.
			var line = new FrameworkElementFactory(typeof(StackPanel));
			line.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			var code = new FrameworkElementFactory(typeof(TextBlock));
			code.SetBinding(TextBlock.TextProperty, new Binding("StockCode"));
			code.SetValue(TextBlock.MinWidthProperty, 60.0);
			line.AppendChild(code);
			var name = new FrameworkElementFactory(typeof(TextBlock));
			name.SetBinding(TextBlock.TextProperty, new Binding("StockName"));
			line.AppendChild(name);
			var itemStyle = new Style(typeof(ListBoxItem));
			itemStyle.Setters.Add(new Setter(FocusableProperty, false));

			_list = new ListBox
			{
				ItemTemplate = new DataTemplate { VisualTree = line },
				ItemContainerStyle = itemStyle,
				Focusable = false,
				MinWidth = 160,
				MaxHeight = 240
			};
			// A preview handler, so the pick happens before the ListBox itself reacts to the
			// press.
			_list.PreviewMouseLeftButtonDown += OnListMouseDown;
			// With StaysOpen false, the popup closes by itself on a click outside it.
			_popup = new Popup
			{
				Child = _list,
				PlacementTarget = this,
				Placement = PlacementMode.Bottom,
				StaysOpen = false
			};
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (_isSettingText)
			{
				return;
			}
			var text = Text.Trim();
			// Text that trims to empty runs no search and gives no suggestions, which also closes
			// the popup.
			var stocks = text.Length == 0 ? new StockInfoItem[0] : StockDictionary.Search(text, MAX_SUGGESTIONS).ToArray();
			_list.ItemsSource = stocks;
			// The first suggestion is preselected, so pressing Enter right after typing picks it.
			_list.SelectedIndex = stocks.Length > 0 ? 0 : -1;
			// Opens only while the box has keyboard focus, so text set from code while another
			// control is focused opens nothing.
			_popup.IsOpen = stocks.Length > 0 && IsKeyboardFocusWithin;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// The popup is only opened together with a non-empty list, so the modulo below never
			// divides by zero. While it is closed, keys go to the plain TextBox handling.
			if (_popup.IsOpen)
			{
				switch (e.Key)
				{
					case Key.Down:
						// Wraps around. With 3 items, Down from index 2 gives (2 + 1) % 3 = 0, and
						// Up from 0 gives (0 + 3 - 1) % 3 = 2.
						_list.SelectedIndex = (_list.SelectedIndex + 1) % _list.Items.Count;
						_list.ScrollIntoView(_list.SelectedItem);
						e.Handled = true;
						return;
					case Key.Up:
						_list.SelectedIndex = (_list.SelectedIndex + _list.Items.Count - 1) % _list.Items.Count;
						_list.ScrollIntoView(_list.SelectedItem);
						e.Handled = true;
						return;
					case Key.Enter:
						Pick(_list.SelectedItem as StockInfoItem);
						e.Handled = true;
						return;
					// Escape only hides the list and leaves the text and SelectedStock as they
					// are.
					case Key.Escape:
						_popup.IsOpen = false;
						e.Handled = true;
						return;
				}
			}
			base.OnPreviewKeyDown(e);
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			// Leaving the box closes the suggestions without picking one.
			_popup.IsOpen = false;
		}

		private void OnListMouseDown(object sender, MouseButtonEventArgs e)
		{
			// ContainerFromElement finds the item around the pressed element. A press outside
			// every item, such as on the scroll bar, finds none and is left to the ListBox.
			var item = ItemsControl.ContainerFromElement(_list, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (item != null)
			{
				Pick(item.DataContext as StockInfoItem);
				e.Handled = true;
			}
		}

		private void Pick(StockInfoItem stock)
		{
			// Closed first, so the popup goes away even when there is no item to pick.
			_popup.IsOpen = false;
			if (stock != null)
			{
				SelectedStock = stock;
				// Picking the stock already selected raises no change; the code is shown again.
				ShowStock(stock);
			}
		}

		/// <summary>
		/// The box shows the selected stock's code, caret at the end.
		/// </summary>
		private static void OnSelectedStockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StockCodeAutoCompleteBox)d).ShowStock(e.NewValue as StockInfoItem);
		}

		private void ShowStock(StockInfoItem stock)
		{
			_isSettingText = true;
			Text = stock == null ? "" : stock.StockCode;
			CaretIndex = Text.Length;
			_isSettingText = false;
		}
	}
}
