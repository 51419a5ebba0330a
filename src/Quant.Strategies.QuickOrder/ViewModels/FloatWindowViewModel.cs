/*
 * Backs the floating quick-order panel. It holds the buy and sell amounts, the quantities and the
 * rebate shown there, and its commands publish events for other handlers to act on instead of
 * placing orders here. The amounts, the rebate and the two row-visibility flags are loaded from
 * CustomSetting in the constructor, and the rebate and the amount inputs are written back to it.
 * The view passed in is resized from the visible rows and hidden by CloseCommand, and the hotkey
 * labels are reloaded from CustomSetting whenever OrderHotkeyChangedEvent is published.
 */
using GalaSoft.MvvmLight.Command;
using Quant.Common;
using Quant.Common.Models;
using Quant.Framework;
using Quant.Framework.ViewModels;
using Quant.Modules.Common;
using Quant.Services;
using Quant.Strategies.QuickOrder.Events;
using Quant.Strategies.QuickOrder.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Quant.Strategies.QuickOrder.ViewModels
{
    public class FloatWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Computed from the current account on each read; no change notification is raised for it.
        /// </summary>
        public Visibility IsCreditAccount
        {
            get
            {
                if (!AccountManager.Account.IsCreditAccount)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        private string _stockName;
        public string StockName
        {
            get { return _stockName; }
            set
            {
                _stockName = value;
                RaisePropertyChanged("StockName");
            }
        }

        private decimal _stockSellAmount;
        public decimal StockSellAmount
        {
            get { return _stockSellAmount; }
            set
            {
                _stockSellAmount = value;
                RaisePropertyChanged("StockSellAmount");
            }
        }

        private decimal _stockBuyAmount;
        public decimal StockBuyAmount
        {
            get { return _stockBuyAmount; }
            set
            {
                _stockBuyAmount = value;
                RaisePropertyChanged("StockBuyAmount");
            }
        }

        /// <summary>
        /// Unlike the amounts, the quantity inputs are neither loaded from nor saved to
        /// CustomSetting.
        /// </summary>
        private decimal _stockSellQuantity;
        public decimal StockSellQuantity
        {
            get { return _stockSellQuantity; }
            set
            {
                _stockSellQuantity = value;
                RaisePropertyChanged("StockSellQuantity");
            }
        }

        private decimal _stockBuyQuantity;
        public decimal StockBuyQuantity
        {
            get { return _stockBuyQuantity; }
            set
            {
                _stockBuyQuantity = value;
                RaisePropertyChanged("StockBuyQuantity");
            }
        }

        private decimal _stockRebate;
        public decimal StockRebate
        {
            get { return _stockRebate; }
            set
            {
                _stockRebate = value;
                // Writes the shared CustomSetting.QuickRebate, the same setting that
                // ClearPositionViewModel writes and reads for its rebate price.
                CustomSetting.QuickRebate = StockRebate;
                RaisePropertyChanged("StockRebate");
            }
        }

        /// <summary>
        /// Shows or hides the amount row. This flag and the quantity-row flag together set the view
        /// height.
        /// </summary>
        private bool _isOrderByAmtVisible;
        public bool IsOrderByAmtVisible
        {
            get { return _isOrderByAmtVisible; }
            set
            {
                _isOrderByAmtVisible = value;
                RaisePropertyChanged("IsOrderByAmtVisible");
            }
        }

        private bool _isOrderByQtyVisible;
        public bool IsOrderByQtyVisible
        {
            get { return _isOrderByQtyVisible; }
            set
            {
                _isOrderByQtyVisible = value;
                RaisePropertyChanged("IsOrderByQtyVisible");
            }
        }

        /// <summary>
        /// The hotkey labels start from CustomSetting and are refreshed by OrderHotkeyChanged.
        /// </summary>
        private string _bKey = CustomSetting.BuyHotKey;
        public string BKey
        {
            get { return _bKey; }
            set
            {
                _bKey = value;
                RaisePropertyChanged("BKey");
            }
        }


        private string _sKey = CustomSetting.SellHotKey;
        public string SKey
        {
            get { return _sKey; }
            set
            {
                _sKey = value;
                RaisePropertyChanged("SKey");
            }
        }

        private string _fbKey = CustomSetting.FundBuyHotKey;
        public string FBKey
        {
            get { return _fbKey; }
            set
            {
                _fbKey = value;
                RaisePropertyChanged("FBKey");
            }
        }

        private string _fsKey = CustomSetting.MarginSellHotKey;
        public string FSKey
        {
            get { return _fsKey; }
            set
            {
                _fsKey = value;
                RaisePropertyChanged("FSKey");
            }
        }

        private double _opacity = 1;
        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                RaisePropertyChanged("Opacity");
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The command only hides the view, so this view model
        /// and its hotkey subscription stay alive.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _view.Hide();
                });
            }
        }

        /// <summary>
        /// Each order command publishes a (code, value) tuple. The code is 1 for the Sell, 2 for
        /// the Buy, 3 for the FundBuy and 4 for the FundSell commands. The amount commands send the
        /// amount on QucikAmountOrderEvent, and the quantity commands send the quantity on
        /// QucikQuantityOrderEvent. Subscribers can tell the commands apart only by that code.
        /// </summary>
        public RelayCommand BuyAmountStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikAmountOrderEvent>().Publish(new Tuple<int, decimal>(2, StockBuyAmount));
                });
            }
        }

        public RelayCommand FundBuyAmountStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikAmountOrderEvent>().Publish(new Tuple<int, decimal>(3, StockBuyAmount));
                });
            }
        }

        public RelayCommand SellAmountStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikAmountOrderEvent>().Publish(new Tuple<int, decimal>(1, StockSellAmount));
                });
            }
        }

        public RelayCommand FundSellAmountStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikAmountOrderEvent>().Publish(new Tuple<int, decimal>(4, StockSellAmount));
                });
            }
        }

        /// <summary>
        /// Saves the sell amount to CustomSetting before publishing it on AmountEvent as (value,
        /// 1), so the next panel starts with it. The buy version below sends code 2.
        /// </summary>
        public RelayCommand StockSellAmountChangedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CustomSetting.QuickSellAmount = StockSellAmount;
                    ServiceProvider.GetEvent<AmountEvent>().Publish(new Tuple<decimal, int>(StockSellAmount, 1));
                });
            }
        }

        public RelayCommand StockBuyAmountChangedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CustomSetting.QuickBuyAmount = StockBuyAmount;
                    ServiceProvider.GetEvent<AmountEvent>().Publish(new Tuple<decimal, int>(StockBuyAmount, 2));
                });
            }
        }

        /// <summary>
        /// Uses the same codes as the amount commands, but sends the quantity inputs.
        /// </summary>
        public RelayCommand BuyQuantityStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Publish(new Tuple<int, decimal>(2, StockBuyQuantity));
                });
            }
        }

        public RelayCommand FundBuyQuantityStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Publish(new Tuple<int, decimal>(3, StockBuyQuantity));
                });
            }
        }

        public RelayCommand SellQuantityStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Publish(new Tuple<int, decimal>(1, StockSellQuantity));
                });
            }
        }

        public RelayCommand FundSellQuantityStockCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Publish(new Tuple<int, decimal>(4, StockSellQuantity));
                });
            }
        }

        /// <summary>
        /// Publishes the same tuple as StockSellQuantityChangedCommand: (StockSellQuantity, 1) on
        /// QuantityEvent. The buy version sends code 2.
        /// </summary>
        public RelayCommand StockSellQuantitytChangedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QuantityEvent>().Publish(new Tuple<decimal, int>(StockSellQuantity, 1));
                });
            }
        }

        public RelayCommand StockBuyQuantityChangedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QuantityEvent>().Publish(new Tuple<decimal, int>(StockBuyQuantity, 2));
                });
            }
        }

        public RelayCommand StockSellQuantityChangedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ServiceProvider.GetEvent<QuantityEvent>().Publish(new Tuple<decimal, int>(StockSellQuantity, 1));
                });
            }
        }


        public RelayCommand SettingCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The settings window is fetched or created by name and shown with a
                    // KeySettingView.
                    var popup = WindowManager.GetOrCreateWindow("HotKeySetting", "快捷键设置", 400, 400);
                    popup.ControlContent = new KeySettingView();
                    popup.Show(false);
                    if (popup != null)
                    {
                        // When the settings window closes, both row flags are read again from
                        // CustomSetting and the height is recomputed with the constructor's
                        // formula.
                        popup.Closed += (obj, args) =>
                        {
                            IsOrderByAmtVisible = CustomSetting.QuickOrderByAmt;
                            IsOrderByQtyVisible = CustomSetting.QuickOrderByQty;
                            _view.Height = 30 + 30 * ((IsOrderByAmtVisible ? 1 : 0) + (IsOrderByQtyVisible ? 1 : 0));
                        };
                    }
                });
            }
        }

        /// <summary>
        /// Set once in the constructor and used for resizing and hiding.
        /// </summary>
        private FloatWindowView _view; 
        public FloatWindowViewModel(FloatWindowView view, string code)
        {
            // Assigning StockRebate writes the loaded value straight back to
            // CustomSetting.QuickRebate.
            this.StockRebate = CustomSetting.QuickRebate;
            this.StockBuyAmount = CustomSetting.QuickBuyAmount;
            this.StockSellAmount = CustomSetting.QuickSellAmount;
            this.IsOrderByAmtVisible = CustomSetting.QuickOrderByAmt;
            this.IsOrderByQtyVisible = CustomSetting.QuickOrderByQty;

            this._view = view;
            StockName = code;
            // Each visible row adds 30 to a base of 30: both rows give 90, one row gives 60 and no
            // rows give 30.
            _view.Height = 30 + 30 * ((IsOrderByAmtVisible ? 1 : 0) + (IsOrderByQtyVisible ? 1 : 0));

            ServiceProvider.GetEvent<Common.Events.OrderHotkeyChangedEvent>().Subscribe(OrderHotkeyChanged);
        }

        /// <summary>
        /// Ignores the payload and reads all four keys again from CustomSetting.
        /// </summary>
        private void OrderHotkeyChanged(object arg)
        {
            BKey = CustomSetting.BuyHotKey;
            SKey = CustomSetting.SellHotKey;
            FBKey = CustomSetting.FundBuyHotKey;
            FSKey = CustomSetting.MarginSellHotKey;
        }
    }
}
