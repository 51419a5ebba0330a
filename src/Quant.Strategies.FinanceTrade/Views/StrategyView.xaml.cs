/*
 * The view model is created after InitializeComponent and receives this view, so XAML bindings see
 * it as DataContext.
 */
using System.Windows.Controls;
using Quant.Strategies.FinanceTrade.ViewModels;

namespace Quant.Strategies.FinanceTrade.Views
{
	/// <summary>
	/// 融易点标签页，由 TabViewModel.Open 创建，视图模型取到打开时的 TabModel
	/// </summary>
	public partial class StrategyView : UserControl
	{
		public StrategyView()
		{
			InitializeComponent();
			DataContext = new StrategyViewModel(this);
		}
	}
}
