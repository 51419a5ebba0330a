using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Quant.Windows.Controls
{
	/// <summary>
	/// 数字输入框：Value在Minimum和Maximum之间，上下按钮、方向键和滚轮按SmallChange增减
	/// </summary>
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_Up", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_Down", Type = typeof(ButtonBase))]
	public class QNumericUpDown : RangeBase
	{
		private TextBox _textBox;

		static QNumericUpDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(QNumericUpDown), new FrameworkPropertyMetadata(typeof(QNumericUpDown)));
			// RangeBase starts at a maximum of 1 and a step of 0.1; prices and quantities need more.
			MaximumProperty.OverrideMetadata(typeof(QNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
			SmallChangeProperty.OverrideMetadata(typeof(QNumericUpDown), new FrameworkPropertyMetadata(1.0));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_textBox = GetTemplateChild("PART_TextBox") as TextBox;
			if (_textBox != null)
			{
				_textBox.LostKeyboardFocus += (s, e) => Commit();
				_textBox.GotKeyboardFocus += (s, e) => _textBox.SelectAll();
				_textBox.PreviewKeyDown += OnTextKeyDown;
			}
			var up = GetTemplateChild("PART_Up") as ButtonBase;
			if (up != null)
			{
				up.Click += (s, e) => Step(SmallChange);
			}
			var down = GetTemplateChild("PART_Down") as ButtonBase;
			if (down != null)
			{
				down.Click += (s, e) => Step(-SmallChange);
			}
			ShowValue();
		}

		protected override void OnValueChanged(double oldValue, double newValue)
		{
			base.OnValueChanged(oldValue, newValue);
			ShowValue();
		}

		/// <summary>
		/// Focus() on the control lands in its text box.
		/// </summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (e.NewFocus == this && _textBox != null)
			{
				_textBox.Focus();
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			if (IsKeyboardFocusWithin)
			{
				Step(e.Delta > 0 ? SmallChange : -SmallChange);
				e.Handled = true;
			}
		}

		private void OnTextKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					Step(SmallChange);
					e.Handled = true;
					break;
				case Key.Down:
					Step(-SmallChange);
					e.Handled = true;
					break;
				case Key.Enter:
					Commit();
					break;
			}
		}

		private void Step(double change)
		{
			Commit();
			// RangeBase coerces Value into [Minimum, Maximum].
			Value += change;
		}

		/// <summary>
		/// Takes the typed text as the value; text that is no number is put back to the value.
		/// </summary>
		private void Commit()
		{
			if (_textBox == null)
			{
				return;
			}
			double value;
			if (double.TryParse(_textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
			{
				Value = value;
			}
			ShowValue();
		}

		private void ShowValue()
		{
			if (_textBox != null)
			{
				_textBox.Text = Value.ToString(CultureInfo.CurrentCulture);
			}
		}
	}
}
