// Stand-in for Telerik's WPF controls: the rows of a RadGridView, read through the WPF ItemCollection.
using System.Collections;
using System.Windows.Controls;

namespace Telerik.Windows.Data
{
	public class DataItemCollection : IEnumerable
	{
		private readonly ItemCollection _items;

		public DataItemCollection(ItemCollection items)
		{
			_items = items;
		}

		/// <summary>
		/// RadGridView.Items (the WPF ItemCollection) is taken where a DataItemCollection is asked for.
		/// </summary>
		public static implicit operator DataItemCollection(ItemCollection items)
		{
			return items == null ? null : new DataItemCollection(items);
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable)_items).GetEnumerator();
		}
	}
}
