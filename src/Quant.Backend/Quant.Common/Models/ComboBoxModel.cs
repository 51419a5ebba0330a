/*
 * Backs a bindable drop-down: it copies the items once, keeps the selected index, and derives
 * SelectedValue from that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quant.Common.Models
{
	/// <summary>
	/// 可绑定的下拉列表：有项时默认选中第一项；SelectedIndex 越界时为 -1（不选），选中项真正变化时触发 SelectedIndexChanged
	/// </summary>
	public class ComboBoxModel : NotifyEntity
	{
		private int _selectedIndex = -1;

		public ComboBoxModel(IEnumerable<ComboBoxItemModel> items)
		{
			// ToList copies the sequence, so later changes to the source don't reach Items.
			Items = items.ToList();
			if (Items.Count > 0)
			{
				_selectedIndex = 0;
			}
		}

		public List<ComboBoxItemModel> Items { get; }

		public event EventHandler<SelectedIndexChangedEventArgs> SelectedIndexChanged;

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// Out-of-range values collapse to -1. With 3 items, setting 5 or -2 both give -1
				// and clear the selection.
				int index = value >= 0 && value < Items.Count ? value : -1;
				// Returning here keeps repeated sets of the same index from raising notifications
				// or SelectedIndexChanged.
				if (index == _selectedIndex)
				{
					return;
				}
				Set(ref _selectedIndex, index);
				// SelectedValue is derived from the index, so bindings to it must be told as well.
				RaisePropertyChanged("SelectedValue");
				if (SelectedIndexChanged != null)
				{
					SelectedIndexChanged(this, new SelectedIndexChangedEventArgs());
				}
			}
		}

		/// <summary>
		/// 选中项的取值，不选时为 null；设为列表中没有的值时不选
		/// </summary>
		public string SelectedValue
		{
			get { return _selectedIndex >= 0 ? Items[_selectedIndex].Value : null; }
			// FindIndex returns -1 when no item matches, and the SelectedIndex setter turns that
			// into no selection.
			set { SelectedIndex = Items.FindIndex(p => p.Value == value); }
		}
	}
}
