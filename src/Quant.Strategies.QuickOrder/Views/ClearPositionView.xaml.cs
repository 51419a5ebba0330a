using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Quant.Common.Models;
using Quant.Strategies.QuickOrder.ViewModels;

namespace Quant.Strategies.QuickOrder.Views
{
    /// <summary>
    /// 一键清仓（还钱、还券）：所选持仓按价格档位、比例或金额批量下单
    /// </summary>
    public partial class ClearPositionView : UserControl
    {
        public ClearPositionView(IEnumerable<StockAsset> assets, string bsflag, string credittype)
        {
            InitializeComponent();
            var viewModel = new ClearPositionViewModel(assets, bsflag, credittype);
            DataContext = viewModel;

            // The amount is turned into quantities at once, but only when every row has its price.
            sellAmount.ValueChanged += (obj, args) =>
            {
                viewModel.StockSellAmount = (decimal)args.NewValue;
                // Parameters being null or any row lacking a positive price skips the conversion;
                // the amount is still stored. All over an empty list is true, so no rows still
                // runs the command.
                if (viewModel.Parameters != null && viewModel.Parameters.All(p => p.PriceSource != null && p.PriceSource.Price > 0))
                {
                    viewModel.StockSellChangedCommand.Execute(null);
                }
            };
        }
    }
}
