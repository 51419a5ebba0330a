// Stand-in for Telerik's WPF controls: RadGridView is the plain WPF DataGrid, its Items read as a DataItemCollection.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
	public class RadGridView : DataGrid
	{
		static RadGridView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(typeof(DataGrid)));
		}
	}
}
