using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Quant.Common;
using Quant.Strategies.QuickOrder.ViewModels;

namespace Quant.Strategies.QuickOrder.Views
{
    /// <summary>
    /// 快捷下单浮动窗口：按金额、数量买卖当前证券，下单热键按的是这里的按钮。关闭只是隐藏，由标签页再显示
    /// </summary>
    public partial class FloatWindowView : Window
    {
        private readonly FloatWindowViewModel _viewModel;

        public FloatWindowView(string stockText)
        {
            InitializeComponent();
            _viewModel = new FloatWindowViewModel(this, stockText);
            DataContext = _viewModel;

            // Hooked once the bindings hold their first values, so only the user's changes are
            // passed on to the tab.
            Loaded += (s, e) =>
            {
                sellAmt.ValueChanged += (obj, args) => { _viewModel.StockSellAmount = (decimal)args.NewValue; _viewModel.StockSellAmountChangedCommand.Execute(null); };
                buyAmt.ValueChanged += (obj, args) => { _viewModel.StockBuyAmount = (decimal)args.NewValue; _viewModel.StockBuyAmountChangedCommand.Execute(null); };
                sellQty.ValueChanged += (obj, args) => { _viewModel.StockSellQuantity = (decimal)args.NewValue; _viewModel.StockSellQuantityChangedCommand.Execute(null); };
                buyQty.ValueChanged += (obj, args) => { _viewModel.StockBuyQuantity = (decimal)args.NewValue; _viewModel.StockBuyQuantityChangedCommand.Execute(null); };
            };
            MouseLeftButtonDown += (s, e) => DragMove();
            HotKeyHelper.HotKeyPressed += OnHotKey;
            // 设置中保存的热键在浮动窗口建好时生效（以后由设置面板改）
            HotKeyHelper.RegisterSavedHotKeys();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling after base.OnClosing keeps this instance and its hot-key subscription
            // alive, so the tab can show it again.
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// 热键按对应的按钮：浮动窗口显示金额一行时按金额，否则按数量
        /// </summary>
        private void OnHotKey(int id)
        {
            // Hot keys are ignored while the window is hidden, so a shortcut never places an order
            // from a closed window.
            if (!IsVisible)
            {
                return;
            }
            // With both rows visible the amount command is used; with neither visible it falls
            // back to amount as well.
            var byAmount = _viewModel.IsOrderByAmtVisible || !_viewModel.IsOrderByQtyVisible;
            RelayCommand command = null;
            // Ids 14, 15 and 21 have no case here; command stays null and nothing is executed for
            // them.
            switch (id)
            {
                case 11:
                    command = byAmount ? _viewModel.BuyAmountStockCommand : _viewModel.BuyQuantityStockCommand;
                    break;
                case 12:
                    command = byAmount ? _viewModel.SellAmountStockCommand : _viewModel.SellQuantityStockCommand;
                    break;
                case 13:
                    command = byAmount ? _viewModel.FundBuyAmountStockCommand : _viewModel.FundBuyQuantityStockCommand;
                    break;
                case 16:
                    command = byAmount ? _viewModel.FundSellAmountStockCommand : _viewModel.FundSellQuantityStockCommand;
                    break;
            }
            if (command != null)
            {
                command.Execute(null);
            }
        }
    }
}
