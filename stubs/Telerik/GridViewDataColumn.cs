// Stand-in for Telerik's WPF controls: a RadGridView text column, the plain WPF DataGridTextColumn.
using System.Windows;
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

		/// <summary>
		/// 单元格模板：设置后单元格显示此模板（数据为该行），不显示文本
		/// </summary>
		public DataTemplate CellTemplate { get; set; }

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			if (CellTemplate == null)
			{
				return base.GenerateElement(cell, dataItem);
			}
			var presenter = new ContentPresenter { ContentTemplate = CellTemplate };
			BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding());
			return presenter;
		}
	}
}
