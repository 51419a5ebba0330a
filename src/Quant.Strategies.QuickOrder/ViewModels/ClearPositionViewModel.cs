/*
 * Builds the grid behind the ClearAssets window, with one row per StockAsset of a single fund, and
 * sends the rows that have a positive quantity and a usable price as one batch order. The
 * constructor fills the rows on a background task (BindData). That task prices them through
 * GetMarketData, then starts a one-second DispatcherTimer that reprices them through the same
 * method. The price picker, the percent picker and the sell-by-amount inputs rewrite each row's
 * price or OrderQuantity, and fills published for the fund update Available through AddDealRows,
 * which reapplies those quantity rules. Closing the window unsubscribes, stops the timer and sets
 * _isClosed, which the loading task checks before it starts the timer.
 */
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.Prism.Events;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core;
using Quant.Framework;
using Quant.Framework.ViewModels;
using Quant.Modules.Common;
using Quant.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Quant.Strategies.QuickOrder.ViewModels
{
    public class ClearPositionViewModel : BaseViewModel
    {
        private ObservableCollection<StrategyStockParameter> _parameters;
        public ObservableCollection<StrategyStockParameter> Parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value;
                RaisePropertyChanged("Parameters");
            }
        }

        private string _clearPositionText;
        public string ClearPositionText
        {
            get { return _clearPositionText; }
            set
            {
                _clearPositionText = value;
                RaisePropertyChanged("ClearPositionText");
            }
        }

        private Visibility _loadingVisibility;
        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set
            {
                _loadingVisibility = value;
                RaisePropertyChanged("LoadingVisibility");
            }
        }

        /// <summary>
        /// The setter also writes CustomSetting.QuickRebate. GetMarketData reads that setting
        /// rather than this field, so a change here, or in FloatWindowViewModel, which writes the
        /// same setting, shows up at the next refresh.
        /// </summary>
        private decimal _stockRebate;
        public decimal StockRebate
        {
            get { return _stockRebate; }
            set
            {
                _stockRebate = value;
                CustomSetting.QuickRebate = StockRebate;
                RaisePropertyChanged("StockRebate");
            }
        }

        private bool _isOrderEnabled = true;
        public bool IsOrderEnabled
        {
            get { return _isOrderEnabled; }
            set
            {
                _isOrderEnabled = value;
                RaisePropertyChanged("IsOrderEnabled");
            }
        }

        private ComboBoxModel _priceSource;
        public ComboBoxModel PriceSource
        {
            get { return _priceSource; }
            set
            {
                _priceSource = value;
                RaisePropertyChanged("PriceSource");
            }
        }

        private bool _isSplitChecked = true;
        public bool IsSplitChecked
        {
            get { return _isSplitChecked; }
            set
            {
                _isSplitChecked = value;
                RaisePropertyChanged("IsSplitChecked");
            }
        }

        private bool _isSellbyAmountChecked = true;
        public bool IsSellbyAmountChecked
        {
            get { return _isSellbyAmountChecked; }
            set
            {
                _isSellbyAmountChecked = value;
                RaisePropertyChanged("IsSellbyAmountChecked");
                // Running the percent rule here means unchecking by-amount puts the percent
                // quantities back; while by-amount is checked, that method changes nothing.
                OnPercentSelectedIndexChanged(null, null);
            }
        }

        private ComboBoxModel _percentSource;
        public ComboBoxModel PercentSource
        {
            get { return _percentSource; }
            set
            {
                _percentSource = value;
                RaisePropertyChanged("PercentSource");
            }
        }

        /// <summary>
        /// Only SellByAmount reads this, and it runs from StockSellChangedCommand, from
        /// ClearPosition and after each batch of fills.
        /// </summary>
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

        public RelayCommand ClearPositionCommand { get; set; }

        public RelayCommand CancelCommand
        {
            get;
            set;
        }

        public RelayCommand StockSellChangedCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Taken from the first asset. Every stock lookup, the fills filter and the batch order use
        /// it, so all assets are treated as one fund's holdings. Stays null when assets is null or
        /// empty.
        /// </summary>
        private string _fundID;

        public ClearPositionViewModel(IEnumerable<StockAsset> assets, string bsflag, string credittype)
        {
            // Assigning through the property writes the same value back to
            // CustomSetting.QuickRebate.
            StockRebate = CustomSetting.QuickRebate;

            // Parameters and PercentSource are still null at this point, so the percent handler
            // that the setter calls returns at once.
            IsSellbyAmountChecked = false;
            if (assets != null && assets.Count() > 0)
            {
                _fundID = assets.FirstOrDefault().FundID;
            }
            this.ClearPositionCommand = new RelayCommand(ClearPosition);
            this.CancelCommand = new RelayCommand(() => { this.DoCancel(); });
            this.StockSellChangedCommand = new RelayCommand(SellByAmount);
            // _fundID must be set before this call, because the loading task and the fills filter
            // below both read it.
            BindData(assets, bsflag, credittype);

            var window = WindowManager.GetWindow("ClearAssets");
            if (window != null)
            {
                // The Closed handler ends the fills subscription and the timer. _isClosed stops a
                // load that is still running from starting a new timer after the window has
                // closed.
                window.Closed += (obj, args) =>
                {
                    ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Unsubscribe(AddDealRows);
                    StopTimer();
                    _isClosed = true;
                };
            }

            // Fills arrive on a background thread, and only for this fund. The third argument
            // makes Prism keep a strong reference, so the subscription lasts until the unsubscribe
            // in the Closed handler.
            ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Subscribe(AddDealRows, ThreadOption.BackgroundThread, true, p => p.FundID == _fundID);
        }
        private void BindData(IEnumerable<StockAsset> assets, string bsflag, string credittype)
        {
            PriceSource = StockHelper.GetPriceSource();
            PriceSource.SelectedValue = bsflag == "B" ? "-1" : "1";
            // The handler is attached after the default selection is assigned, so that assignment
            // cannot set _isPriceSelected. The default depends only on whether bsflag is "B".
            PriceSource.SelectedIndexChanged += OnPriceSelectedIndexChanged;

            PercentSource = StockHelper.GetRatioOrderSource();
            PercentSource.SelectedValue = "1";
            // The handler is attached after the default percent value 1 is assigned;
            // OnPercentSelectedIndexChanged treats 1 as the full Available quantity.
            PercentSource.SelectedIndexChanged += OnPercentSelectedIndexChanged;

            // The caption depends only on credittype, with "0", "1" and any other value each
            // getting their own text.
            if (credittype == "0")
            {
                ClearPositionText = "一键清仓";
            }
            else if (credittype == "1")
            {
                ClearPositionText = "一键还钱";
            }
            else
            {
                ClearPositionText = "一键还券";
            }

            string tradeside = StockHelper.GetTradeType(bsflag, credittype);

            // _loadTask is kept so that AddDealRows can wait for the rows before it updates them.
            _loadTask = TaskHelper.Run(() =>
            {
                var list = new ObservableCollection<StrategyStockParameter>();
                ObservableCollection<StockAsset> shares = null;
                // With more than 10 assets, the holdings are read in one GetStockShare call for
                // the fund; with 10 or fewer, each stock is looked up on its own. For example, 12
                // assets make one bulk call and 8 assets make eight GetAvailableQuantity calls.
                // Either lookup runs only when credittype is "0".
                var isQuery = assets.Count() > 10;
                if (credittype == "0" && isQuery)
                {
                    shares = StockManager.GetStockShare(_fundID);
                }
                int index = 1;
                foreach (var item in assets)
                {
                    var assetItem = new StrategyStockParameter();

                    assetItem.RowNo = index++;
                    assetItem.StockCode = item.StockCode;
                    assetItem.MarketID = item.MarketID;
                    assetItem.StockName = item.StockName;
                    assetItem.Available = item.AvailableQuantity;
                    // Starts from the asset's own quantity. The branches below may replace it, and
                    // a stock missing from the bulk result keeps this value.
                    assetItem.MaxQuantity = assetItem.Available;
                    if (credittype == "0")
                    {
                        if (!isQuery)
                        {
                            assetItem.MaxQuantity = StockManager.GetAvailableQuantity(item.MarketID, item.StockCode, _fundID);
                            assetItem.Available = assetItem.MaxQuantity;
                        }
                        else if (shares != null)
                        {
                            var share = shares.FirstOrDefault(p => p.MarketID == item.MarketID && p.StockCode == item.StockCode);
                            if (share != null)
                            {
                                assetItem.MaxQuantity = share.AvailableQuantity;
                                assetItem.Available = assetItem.MaxQuantity;
                            }
                        }
                    }
                    else if (credittype == "2")
                    {
                        // Only MaxQuantity, and so the first OrderQuantity, passes through
                        // GetCeilQuantity with a lot of 100. Available keeps the asset's quantity,
                        // so the percent rule later works from the unrounded figure.
                        assetItem.MaxQuantity = StockHelper.GetCeilQuantity(assetItem.MaxQuantity, 100);
                    }

                    // Each row starts by ordering its whole MaxQuantity, until a percent or amount
                    // rule rewrites it.
                    assetItem.OrderQuantity = assetItem.MaxQuantity;
                    assetItem.TradeType = AccountManager.Account.CreditFlag;
                    assetItem.BsFlag = bsflag;
                    assetItem.CreditType = credittype;
                    assetItem.TradeSideText = tradeside;
                    assetItem.FundID = item.FundID;

                    list.Add(assetItem);
                }
                // Rows are priced before they are published through Parameters, so the first grid
                // the user sees already carries prices.
                GetMarketData(list);

                Parameters = list;
                LoadingVisibility = Visibility.Collapsed;

                // The timer is created on the UI thread because a DispatcherTimer ticks on the
                // dispatcher of the thread that creates it. _isClosed is read on that thread, so a
                // window closed during loading gets no timer.
                ThreadDispatcher.Invoke(() =>
                {
                    if (!_isClosed)
                    {
                        StartTimer();
                    }
                });
            });
        }

        /// <summary>
        /// Null until loading ends, and null again after StopTimer.
        /// </summary>
        private DispatcherTimer _timer;
        private void StartTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 1);
            // Ticks run on the UI thread. The quote fetch is pushed to a task, and GetMarketData
            // marshals the row updates back to the UI thread.
            _timer.Tick += (obj, args) =>
            {
                if (Parameters != null)
                {
                    TaskHelper.Run(() =>
                    {
                        GetMarketData(Parameters);
                    });
                }
            };
            _timer.Start();
        }
        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                // Clearing the reference makes a second StopTimer call do nothing.
                _timer = null;
            }
        }
        /// <summary>
        /// Fetches quotes for all resolvable rows in one MarketManager call and writes each row's
        /// price on the UI thread. A row's SelectedStock is looked up in StockDictionary until it
        /// is found. A row whose stock is never found is left out of the fetch and gets no
        /// PriceModel, so ClearPosition skips it.
        /// </summary>
        private void GetMarketData(IEnumerable<StrategyStockParameter> list)
        {
            List<StockInfoItem> stockList = new List<StockInfoItem>();
            foreach (var item in list)
            {
                if (item.SelectedStock == null)
                {
                    item.SelectedStock = StockDictionary.GetStockByCode(item.StockCode, item.MarketID);
                }
                if (item.SelectedStock != null)
                {
                    stockList.Add(item.SelectedStock);
                }
            }
            if (stockList.Count > 0)
            {
                var marketDataList = MarketManager.GetMarketData(stockList);

                ThreadDispatcher.Invoke(() =>
                {
                    foreach (var item in list)
                    {
                        if (item.SelectedStock != null)
                        {
                            // On first load, a row without a quote gets a PriceModel with no
                            // market data and no computed price; on later refreshes it keeps its
                            // old price.
                            var marketData = marketDataList.FirstOrDefault(p => p.MarketID == item.MarketID && p.StockCode == item.StockCode);
                            if (item.PriceSource == null)
                            {
                                item.PriceSource = new PriceModel();
                                item.PriceSource.MarketData = marketData;
                                if (marketData != null)
                                {
                                    // The rebate price is the last deal price lowered by
                                    // QuickRebate percent, rounded to the stock's price digits and
                                    // held at or above the lower limit. For example, a deal price
                                    // of 10.00 with a rebate of 2 gives 9.80; a rebate of 15 gives
                                    // 8.50, which a lower limit of 9.00 lifts to 9.00.
                                    item.PriceSource.Price = Math.Max(marketData.NLowLimit, Math.Round(marketData.NDealPrice * (1 - CustomSetting.QuickRebate / 100), item.SelectedStock.PriceDigits));
                                }
                            }
                            else if (marketData != null)
                            {
                                // The row keeps its PriceModel and gets the fresh market data. Once
                                // a price option is picked with OnPriceSelectedIndexChanged, the
                                // price follows that option; until then it is the rebate price.
                                item.PriceSource.MarketData = marketData;
                                item.PriceSource.Price = _isPriceSelected ? StockHelper.GetValidPrice(marketData, item.PriceSource.PriceIndex) : Math.Max(marketData.NLowLimit, Math.Round(marketData.NDealPrice * (1 - CustomSetting.QuickRebate / 100), item.SelectedStock.PriceDigits));
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Set by the first price pick and not cleared anywhere in this class, so every later
        /// refresh prices the existing rows by their PriceIndex instead of by the rebate.
        /// </summary>
        private bool _isPriceSelected;
        private void OnPriceSelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
        {
            if (Parameters == null)
            {
                return;
            }
            _isPriceSelected = true;
            // The picked value is stored on each row as PriceIndex, so that later refreshes reuse
            // it.
            var index = DataConvert.ToInt32(PriceSource.SelectedValue);
            foreach (var item in Parameters)
            {
                // A row with no PriceModel yet is left unchanged by the pick.
                if (item.PriceSource != null)
                {
                    item.PriceSource.PriceIndex = index;
                    item.PriceSource.Price = StockHelper.GetValidPrice(item.PriceSource.MarketData, index);
                }
            }
        }
        /// <summary>
        /// Rewrites OrderQuantity from Available when selling by percent. Value 1 takes the full
        /// Available. Any other value v gives Available / v, passed through GetQuantity with a lot
        /// of 100; for example, v = 2 with 1500 available gives 750 before that rounding. Does
        /// nothing while by-amount is checked, or before the rows and the percent source exist.
        /// </summary>
        private void OnPercentSelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
        {
            if (PercentSource == null || Parameters == null)
            {
                return;
            }

            var value = DataConvert.ToInt32(PercentSource.SelectedValue);

            if (!IsSellbyAmountChecked)
            {
                foreach (var item in Parameters)
                {
                    if (value == 1)
                    {
                        item.OrderQuantity = item.Available;
                    }
                    else
                    {
                        item.OrderQuantity = StockHelper.GetQuantity(item.Available / value, 100);
                    }
                }
            }
        }

        private void ClearPosition()
        {
            // Amount-based quantities are recomputed from the current prices first, because the
            // prices may have moved since the amount was entered.
            SellByAmount();

            // The first message covers rows that have no positive quantity at all. The second
            // covers rows that have quantities but no PriceModel that is not stopped and has a
            // price above zero.
            if (Parameters == null || Parameters.Count(item => item.OrderQuantity > 0) <= 0)
            {
                WindowManager.ShowMessage("交易股数不能为零");
                return;
            }
            var list = Parameters.Where(p => p.OrderQuantity > 0 && p.PriceSource != null && !p.PriceSource.IsStop && p.PriceSource.Price > 0);
            if (list == null || list.Count() <= 0)
            {
                WindowManager.ShowMessage("当前无需交易");
                return;
            }

            TaskHelper.Run(() =>
            {
                // The order is sent off the UI thread. Only a failure is reported, by showing the
                // returned errors.
                var result = TradeHelper.BatchOrderStock(_fundID, 0, 0, list, 0, IsSplitChecked);
                if (!result.IsSuccess)
                {
                    WindowManager.ShowMessage(result.Errors);
                }
            });
        }
        private void DoCancel()
        {
            // Closing the window this way also runs the Closed handler attached in the
            // constructor.
            WindowManager.CloseWindow("ClearAssets");
        }

        private void SellByAmount()
        {
            if (IsSellbyAmountChecked && Parameters != null)
            {
                foreach (var item in Parameters)
                {
                    // StockSellAmount is in units of 10,000. For example, 5 at a price of 12.50
                    // gives 50000 / 12.5 = 4000 shares, rounded to a lot of 100 and capped at
                    // Available. A row with no PriceSource, or a price of 0, is skipped; it is not
                    // ordered either.
                    if (item.PriceSource != null && item.PriceSource.Price > 0)
                    {
                        var qty = StockHelper.GetQuantity(StockSellAmount * 10000 / item.PriceSource.Price, 100);
                        item.OrderQuantity = Math.Min(qty, item.Available);
                    }
                }
            }
        }

        private bool _isClosed;
        private Task _loadTask;
        /// <summary>
        /// Runs on a background thread for each batch of this fund's fills. Each filled stock's
        /// Available is read again from StockManager and stored on its row, and fills for stocks
        /// not in the grid are ignored. The percent rule and then the amount rule are reapplied, so
        /// OrderQuantity follows the new Available while MaxQuantity stays as loaded.
        /// </summary>
        private void AddDealRows(CacheResult<StockDeal> cache)
        {
            TaskHelper.Run(() =>
            {
                // A batch that arrives while the rows are loading waits for them, so its fills
                // are not lost.
                _loadTask.Wait();
                foreach (var stockDeal in cache.List)
                {
                    var available = StockManager.GetAvailableQuantity(stockDeal.Market, stockDeal.StockCode, _fundID);
                    var parameter = Parameters.FirstOrDefault(p => p.StockCode == stockDeal.StockCode && p.MarketID == stockDeal.Market);
                    if (parameter != null)
                    {
                        parameter.Available = available;
                    }
                }
                OnPercentSelectedIndexChanged(null, null);
                SellByAmount();
            });
        }
    }
}
