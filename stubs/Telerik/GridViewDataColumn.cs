// Stand-in for Telerik's WPF controls: a RadGridView text column, the plain WPF DataGridTextColumn.
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
	public class GridViewDataColumn : DataGridTextColumn
	{
		/// <summary>
		/// 列的数据绑定
		/// </summary>
		public BindingBase DataMemberBinding
		{
			get { return Binding; }
			set { Binding = value; }
		}
	}
}
