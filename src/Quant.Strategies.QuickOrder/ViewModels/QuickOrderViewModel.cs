/*
 * Drives one quick-order trading tab for the current account. It holds the selected stock, its
 * live quote, the price and quantity inputs, and the position, order, cancelable-order and deal
 * lists, which are loaded on background tasks. The constructor subscribes to event-bus events, and
 * TabClosed removes every one of those subscriptions. Manual commands and quick amount or quantity
 * events first derive a price and quantity from the quote and the account's limits. They then call
 * DoOrder, which validates the order and sends it in chunks of DisassembleQuantity. A one-second
 * timer reads a stock from an external window and republishes it as a keyboard selection, and
 * pushed deal reports undo the local fund and quantity deductions DoOrder makes.
 */
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.Prism.Events;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Common.ViewModels;
using Quant.Core;
using Quant.Framework;
using Quant.Modules.Common;
using Quant.Modules.Common.Views;
using Quant.Services;
using Quant.Strategies.QuickOrder.Events;
using Quant.Strategies.QuickOrder.Hook;
using Quant.Strategies.QuickOrder.Views;
using Quant.UnifiedApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Quant.Strategies.QuickOrder.ViewModels
{
    /// <summary>
    /// View model bound to one QuickOrderView. It keeps a reference to that view so it can reach
    /// its grids and text boxes directly, such as gridStock, txtQuantity and txtStockCode.
    /// </summary>
    public class QuickOrderViewModel : TabViewModel
    {
        /// <summary>
        /// 可见 ： 信用账户
        /// </summary>
        public Visibility CreditVisibility
        {
            // Evaluated on each read. _account is readonly and set once in the constructor, so the
            // result never changes after construction and no change notification is raised for it.
            get
            {
                if (_account == null || !_account.IsCreditAccount) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        //是否自动拆单
        private bool _isAutoDisassemble = false;
        public bool IsAutoDisassemble
        {
            get { return _isAutoDisassemble; }
            // When splitting is switched off, DisassembleQuantity goes back to MaxQuantity.
            // DoOrder then rejects anything above MaxQuantity, so the order goes out as one chunk.
            // Switching splitting on keeps the current chunk size, which starts at 1,000,000.
            set
            {
                _isAutoDisassemble = value;
                RaisePropertyChanged("IsAutoDisassemble");
                if (!_isAutoDisassemble)//自动拆单不需要重置拆单数量
                    DisassembleQuantity = MaxQuantity;
            }
        }

        /// <summary>
        /// The default matches the 100万 written into the over-limit prompts. DoOrder compares
        /// OrderQuantity against this value and also uses it in its rejection message.
        /// </summary>
        public decimal _maxQuantity = 1000000;
        /// <summary>
        /// 股票最大委托数量
        /// </summary>
        public decimal MaxQuantity
        {
            get { return _maxQuantity; }
            set
            {
                _maxQuantity = value;
                RaisePropertyChanged("MaxQuantity");
            }
        }

        /// <summary>
        /// Lot size used by DoOrder. DisassembleQuantity must be a whole multiple of it, and so
        /// must buy and margin-sell quantities of FundType.Stock.
        /// </summary>
        private decimal _quantityUnit = 100;
        /// <summary>
        /// 委托数量最小单位
        /// </summary>
        public decimal QuantityUnit
        {
            get { return _quantityUnit; }
            set
            {
                _quantityUnit = value;
                RaisePropertyChanged("QuantityUnit");
            }
        }

        /// <summary>
        /// Chunk size for DoOrder's send loop. For example, 2,500,000 shares with the default
        /// 1,000,000 go out as 1,000,000, 1,000,000 and 500,000.
        /// </summary>
        private decimal _disassembleQuantity = 1000000;
        /// <summary>
        /// 股票拆单数量
        /// </summary>
        public decimal DisassembleQuantity
        {
            get { return _disassembleQuantity; }
            set
            {
                _disassembleQuantity = value;
                RaisePropertyChanged("DisassembleQuantity");
            }
        }

        /// <summary>
        /// Replaced by SelectStock with a snapshot and then by GetMarketData on each pushed quote.
        /// While it is null, OrderByAmount and OrderByQuantity return false, and quick orders stop.
        /// </summary>
        private MarketRealData _marketData;
        public MarketRealData MarketData
        {
            get { return _marketData; }
            set
            {
                _marketData = value;
                RaisePropertyChanged("MarketData");
            }
        }

        private bool _hideDealConfirm;
        /// <summary>
        /// 成交后是否弹框提示
        /// </summary>
        public bool HideDealConfirm
        {
            get { return _hideDealConfirm; }
            set
            {
                _hideDealConfirm = value;
                RaisePropertyChanged("HideDealConfirm");
            }
        }

        /// <summary>
        /// Loaded by BindPosition. ClearStock reads the rows whose IsSelected is set. Between
        /// reloads, DoOrder and AddDealRows adjust AvailableQuantity and StockQuantity on these
        /// rows in place.
        /// </summary>
        private ObservableCollection<StockAsset> _stockSource;
        /// <summary>
        /// 可清仓股票
        /// </summary>
        public ObservableCollection<StockAsset> StockSource
        {
            get { return _stockSource; }
            set
            {
                _stockSource = value;
                RaisePropertyChanged("StockSource");
            }
        }

        private StockInfoItem _selectedStock;
        /// <summary>
        /// 买入证券代码框选中的股票
        /// </summary>
        public StockInfoItem SelectedStock
        {
            get { return _selectedStock; }
            // A non-null value runs SelectStock, which resets the price, loads a snapshot quote,
            // swaps the market-data subscription and updates the float window. Setting null only
            // clears the selection. The MarketDataChangedEvent filter compares incoming quotes
            // against this property.
            set
            {
                _selectedStock = value;
                RaisePropertyChanged("SelectedStock");
                if (value != null)
                {
                    SelectStock(_selectedStock);
                }
            }
        }

        private decimal _orderQuantity;
        public decimal OrderQuantity
        {
            get { return _orderQuantity; }
            set
            {
                _orderQuantity = value;
                RaisePropertyChanged("OrderQuantity");
                // Every assignment, including the intermediate ones inside OrderByAmount,
                // recomputes OrderAmount from the current StockPrice.
                CalcOrderAmount();
            }
        }

        /// <summary>
        /// Kept in units of 10,000 by CalcOrderAmount, not in single currency units.
        /// </summary>
        private decimal _orderAmount;
        /// <summary>
        /// 下单金额（万元）
        /// </summary>
        public decimal OrderAmount
        {
            get { return _orderAmount; }
            set
            {
                _orderAmount = value;
                RaisePropertyChanged("OrderAmount");
            }
        }

        /// <summary>
        /// Zero means not yet priced. GetMarketData fills it from the last deal price only while it
        /// is zero, so a price the user typed is not overwritten by later quotes.
        /// </summary>
        private decimal _stockPrice;
        /// <summary>
        /// 输入框价格
        /// </summary>
        public decimal StockPrice
        {
            get { return _stockPrice; }
            set
            {
                _stockPrice = value;
                RaisePropertyChanged("StockPrice");
                CalcOrderAmount();
            }
        }

        private StockInfoItem _selectedBuyStock;
        /// <summary>
        /// 买入证券代码框选中的股票
        /// </summary>
        public StockInfoItem SelectedBuyStock
        {
            get { return _selectedBuyStock; }
            set
            {
                _selectedBuyStock = value;
                RaisePropertyChanged("SelectedBuyStock");
            }
        }

        /// <summary>
        /// Cleared while CancelOrder's background cancel runs and set again when it finishes.
        /// </summary>
        private bool _isCancelEnabled = true;
        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            set
            {
                _isCancelEnabled = value;
                RaisePropertyChanged("IsCancelEnabled");
            }
        }

        public FilterOption OrderFilterOption { get; set; }

        public FilterOption DealFilterOption { get; set; }

        /// <summary>
        /// Created in InitSource with page size 20 and BindDeal as its callback.
        /// </summary>
        private PageInfo _dealPager;
        public PageInfo DealPager
        {
            get { return _dealPager; }
            set { _dealPager = value; RaisePropertyChanged("DealPager"); }
        }

        /// <summary>
        /// Created in InitSource with page size 20 and BindOrder as its callback.
        /// </summary>
        private PageInfo _orderPager;
        public PageInfo OrderPager
        {
            get { return _orderPager; }
            set { _orderPager = value; RaisePropertyChanged("OrderPager"); }
        }

        /// <summary>
        /// Recomputed by OrderByAmount and OrderByQuantity at the derived price. Its AvailableBuy,
        /// FinancingBuy, Available and MarginSell cap the quantity, and DoOrder uses Available for
        /// its odd-lot rule.
        /// </summary>
        private StockSum _stockSum;
        public StockSum StockSum
        {
            get { return _stockSum; }
            set { _stockSum = value; RaisePropertyChanged("StockSum"); }
        }

        private ObservableCollection<StockPositionItem> _stockPositionSource;
        public ObservableCollection<StockPositionItem> StockPositionSource
        {
            get { return _stockPositionSource; }
            set { _stockPositionSource = value; RaisePropertyChanged("StockPositionSource"); }
        }

        private ObservableCollection<StockOrder> _orderSource;
        public ObservableCollection<StockOrder> OrderSource
        {
            get { return _orderSource; }
            set { _orderSource = value; RaisePropertyChanged("OrderSource"); }
        }

        /// <summary>
        /// Loaded by BindCancelOrder. The IsSelected flags set on its rows decide what CancelOrder
        /// sends.
        /// </summary>
        private ObservableCollection<StockOrder> _cancelOrderSource;
        public ObservableCollection<StockOrder> CancelOrderSource
        {
            get { return _cancelOrderSource; }
            set { _cancelOrderSource = value; RaisePropertyChanged("CancelOrderSource"); }
        }

        private ObservableCollection<StockDeal> _dealSource;
        public ObservableCollection<StockDeal> DealSource
        {
            get { return _dealSource; }
            set { _dealSource = value; RaisePropertyChanged("DealSource"); }
        }

        private bool _stockSelectAll;
        public bool StockSelectAll
        {
            get { return _stockSelectAll; }
            set
            {
                _stockSelectAll = value;
                RaisePropertyChanged("StockSelectAll");
                // Walks the rows of the view's stock grid rather than StockSource, casting each
                // row to StockAsset.
                SelectAll(_view.gridStock.Items, _stockSelectAll);
            }
        }

        private bool _isCancelOrderChecked;
        public bool IsCancelOrderChecked
        {
            get { return _isCancelOrderChecked; }
            set
            {
                _isCancelOrderChecked = value;
                RaisePropertyChanged("IsCancelOrderChecked");
                // Pushes the check state onto every row of CancelOrderSource. BindCancelOrder
                // writes the backing field directly so this loop does not run during a reload.
                SelectAllCancelOrderItem(_isCancelOrderChecked);
            }
        }

        private StockAsset _selectStockAsset;
        /// <summary>
        /// Row chosen in the position grid. SelectStockCommand turns it into a selected stock.
        /// </summary>
        public StockAsset SelectStockAsset
        {
            get { return _selectStockAsset; }
            set { _selectStockAsset = value; RaisePropertyChanged("SelectStockAsset"); }
        }

        public RelayCommand SelectStockCommand
        {
            get
            {
                // A new command object is built on every read of this property.
                return new RelayCommand(
               () =>
               {
                   if (SelectStockAsset != null)
                   {
                       // The asset is looked up by code and market and published as
                       // UserKeyBoardEvent, which reaches OnUserKeyBoard and sets SelectedStock. A
                       // failed lookup publishes null, which clears the selection.
                       var stock = StockDictionary.GetStockByCode(SelectStockAsset.StockCode, SelectStockAsset.MarketID);
                       ServiceProvider.GetEvent<UserKeyBoardEvent>().Publish(stock);
                   }
               });
            }
        }

        public RelayCommand BuyStockCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // The prompt only appears above MaxQuantity. Accepting keeps the current
                        // chunk size. Declining turns splitting off, which resets the chunk size,
                        // so DoOrder then refuses the order. At or below the limit,
                        // IsAutoDisassemble keeps its previous value.
                        if (OrderQuantity > MaxQuantity)
                        {

                            if (WindowManager.Confirm("委托数量超过100万,是否拆单", delayClose: 10))
                            {
                                IsAutoDisassemble = true;
                            }
                            else
                            {
                                IsAutoDisassemble = false;
                            }
                        }

                        DoOrder("B", "0");
                    });
            }
        }

        public RelayCommand FundBuyStockCommand
        {
            get
            {
                return new RelayCommand(
               () =>
               {
                   // Financing buy, the same flags as quick-order type 3. There is no over-limit
                   // prompt here, so with splitting off a quantity above MaxQuantity is refused by
                   // DoOrder.
                   DoOrder("B", "1");
               });
            }
        }

        public RelayCommand MarginSellCommand
        {
            get
            {
                return new RelayCommand(
               () =>
               {
                   // Margin sell, the same flags as quick-order type 4. DoOrder requires its
                   // quantity to be a whole multiple of QuantityUnit.
                   DoOrder("S", "2");
               });
            }
        }

        public RelayCommand SellStockCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // A common sell needs the position list to be loaded and a stock to be
                        // chosen. Otherwise the command does nothing and shows no message.
                        if (StockSource == null || SelectedStock == null)
                        {
                            return;
                        }

                        if (OrderQuantity > MaxQuantity)
                        {
                            if (WindowManager.Confirm("委托数量超过100万，是否拆单", delayClose: 10))
                            {
                                IsAutoDisassemble = true;
                            }
                            else
                            {

                                IsAutoDisassemble = false;
                            }
                        }

                        DoOrder("S", "0");
                    });
            }
        }

        public RelayCommand<decimal> SetPriceCommand { get; set; }

        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(
               () =>
               {
                   // Each loader starts its own background task, so the four lists refill
                   // independently and in no guaranteed order.
                   BindPosition();
                   BindDeal();
                   BindOrder();
                   BindCancelOrder();
               });
            }
        }

        public RelayCommand ClearStockCommand { get; set; }

        public RelayCommand<object> CancelOrderCommand { get; set; }

        /// <summary>
        /// Each list loader passes its own token source to TaskHelper.Run by reference. DoOrder
        /// also uses _orderCTS.
        /// </summary>
        private CancellationTokenSource _stockCTS;
        private CancellationTokenSource _orderCTS;

        /// <summary>
        /// Resolved once from the tab's accounts. Its FundID filters the order, deal and fund
        /// events and is passed to every query.
        /// </summary>
        private readonly AccountInfo _account;

        private QuickOrderView _view;

        /// <summary>
        /// Passed as the strategy number to the StrategyManager order and deal queries.
        /// </summary>
        private const int _strategyNo = -1;

        public QuickOrderViewModel(QuickOrderView view, string tabName = "")
        {
            _view = view;
            // The account must be set before any subscription below, because the event filters
            // read _account.FundID when events arrive.
            _account = AccountManager.GetCurrentAccount(TabModel.Accounts);

            ClearStockCommand = new RelayCommand(ClearStock);
            CancelOrderCommand = new RelayCommand<object>(CancelOrder);

            ServiceProvider.GetEvent<MarketServerConnectedEvent>().Subscribe(MarketServerConnected, ThreadOption.UIThread);
            // The filter lets only quotes for the currently selected market and code reach
            // GetMarketData, on the UI thread.
            ServiceProvider.GetEvent<MarketDataChangedEvent>().Subscribe(GetMarketData, ThreadOption.UIThread, true,
                p => SelectedStock != null && p.MarketID == SelectedStock.MarketID && p.StockCode == SelectedStock.StockCode);
            ServiceProvider.GetEvent<UserKeyBoardEvent>().Subscribe(OnUserKeyBoard, ThreadOption.UIThread);
            ServiceProvider.GetEvent<QucikAmountOrderEvent>().Subscribe(DoQuickAmountOrder, ThreadOption.UIThread);
            ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Subscribe(DoQuickQuantityOrder, ThreadOption.UIThread);
            // Order and deal pushes are handled on background threads and are filtered to this
            // account's fund.
            ServiceProvider.GetEvent<StrategyOrdersAddedEvent>().Subscribe(AddOrderRows, ThreadOption.BackgroundThread, true, p => p.FundID == _account.FundID);
            ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Subscribe(AddDealRows, ThreadOption.BackgroundThread, true, p => p.FundID == _account.FundID);

            // The handler runs for a close carrying an empty name or this tab's name, on the
            // publishing thread.
            ServiceProvider.GetEvent<StrategyTabClosedEvent>().Subscribe(TabClosed, ThreadOption.PublisherThread, true, item => item == "" || item == TabModel.Name);
            ServiceProvider.GetEvent<AmountEvent>().Subscribe(OrderAmountChanged, ThreadOption.BackgroundThread);
            ServiceProvider.GetEvent<QuantityEvent>().Subscribe(OrderQuantityChanged, ThreadOption.BackgroundThread);
            // Registered with keepSubscriberReferenceAlive set to false, unlike the filtered
            // subscriptions above, and filtered to this account's fund.
            ServiceProvider.GetEvent<AccountFundRefreshEvent>().Subscribe(FundChanged, ThreadOption.PublisherThread, false, p => p.FundID == _account.FundID);
            // InitSource must run first: it creates the pagers that the order and deal loaders
            // read.
            InitSource();
            var stock = StockDictionary.GetStockByCode("000001", "2");
            // The initial stock goes through the same path as a keyboard entry, so SelectStock
            // subscribes its quotes and opens the float window.
            OnUserKeyBoard(stock);
            // timer is already built by its field initializer, which runs before this constructor
            // body.
            timer.Interval = TimeSpan.FromMilliseconds(1000);

            timer.Tick += timer_Tick;
            timer.Start();



        }
        /// <summary>
        /// A DispatcherTimer, so Tick runs on the dispatcher of the thread that built the view
        /// model.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Created by SelectStock on the first selection and only shown or hidden afterwards.
        /// timer_Tick does nothing while it is null.
        /// </summary>
        FloatWindowView windowView = null;



        private void timer_Tick(object sender, EventArgs e)
        {
            if (windowView == null)
                return;
            // Only an explicit false stops the tick. An indeterminate check box lets it continue.
            if (windowView.check.IsChecked == false)
                return;
            string thirdParty = windowView.thirdPartyName.SelectedValue.ToString();
            // The third-party combo selection chooses the reader. One option goes through
            // DfcfCodeHelper and another through TdxCodeHelper. Other values do nothing.
            switch (thirdParty)
            {
                case "东方财富":
                    try
                    {
                        HandleDfcfStockCode();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from this reader are logged and swallowed, so the timer keeps
                        // ticking on the next second.
                        LogHelper.Error(ex.ToString());
                    }

                    break;
                case "通达信":
                    HandleTdxStockName();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The published stock reaches OnUserKeyBoard, which ignores it when it equals the current
        /// selection, so an unchanged external window does not reselect the stock every second.
        /// </summary>
        private void HandleDfcfStockCode()
        {
            // Capture 1 is tried first. If it gives no match, capture 2 is tried; a stock that
            // neither yields is not published.
            var stock = StockDictionary.GetStockByCode(DfcfCodeHelper.GetStockNameCaptureWindow(1), "");

            if (stock != null)
            {
                ServiceProvider.GetEvent<UserKeyBoardEvent>().Publish(stock);
            }
            else
            {
                stock = StockDictionary.GetStockByCode(DfcfCodeHelper.GetStockNameCaptureWindow(2), "");
                if (stock != null)
                {
                    ServiceProvider.GetEvent<UserKeyBoardEvent>().Publish(stock);
                }
            }

        }
        private void HandleTdxStockName()
        {
            // The external window's title text is matched by stock name rather than by code. An
            // empty title ends the tick.
            var stockName = TdxCodeHelper.GetStockNameByTitle();
            if (string.IsNullOrEmpty(stockName))
            {
                return;
            }

            var stock = StockDictionary.GetStockByName(stockName);

            if (stock != null)
            {
                ServiceProvider.GetEvent<UserKeyBoardEvent>().Publish(stock);
            }
        }

        /// <summary>
        /// Removes all eleven subscriptions made in the constructor, so a subscription added there
        /// needs a matching line here. It then hides the float window, disposes the view and stops
        /// the timer.
        /// </summary>
        private void TabClosed(string obj)
        {
            ServiceProvider.GetEvent<MarketServerConnectedEvent>().Unsubscribe(MarketServerConnected);
            ServiceProvider.GetEvent<MarketDataChangedEvent>().Unsubscribe(GetMarketData);
            ServiceProvider.GetEvent<UserKeyBoardEvent>().Unsubscribe(OnUserKeyBoard);
            ServiceProvider.GetEvent<QucikAmountOrderEvent>().Unsubscribe(DoQuickAmountOrder);
            ServiceProvider.GetEvent<QucikQuantityOrderEvent>().Unsubscribe(DoQuickQuantityOrder);
            ServiceProvider.GetEvent<StrategyOrdersAddedEvent>().Unsubscribe(AddOrderRows);
            ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Unsubscribe(AddDealRows);
            ServiceProvider.GetEvent<StrategyTabClosedEvent>().Unsubscribe(TabClosed);
            ServiceProvider.GetEvent<AmountEvent>().Unsubscribe(OrderAmountChanged);
            ServiceProvider.GetEvent<QuantityEvent>().Unsubscribe(OrderQuantityChanged);
            ServiceProvider.GetEvent<AccountFundRefreshEvent>().Unsubscribe(FundChanged);
            if (windowView != null)
                windowView.Hide();
            _view.Dispose();
            timer.Stop();
        }

        /// <summary>
        /// 计算交易金额
        /// </summary>
        private void CalcOrderAmount()
        {
            // Example: 2,000 shares at 12.50 give 25,000, shown as 2.5.
            OrderAmount = OrderQuantity * StockPrice / 10000;
        }

        /// <summary>
        /// Runs on a background thread. It only fills price and quantity, discarding the bool
        /// result, and places no order.
        /// </summary>
        private void OrderAmountChanged(Tuple<decimal, int> tuple)
        {
            OrderByAmount(tuple);
        }

        private void OrderQuantityChanged(Tuple<decimal, int> tuple)
        {
            OrderByQuantity(tuple);
        }

        /// <summary>
        /// 金额委托
        /// </summary>
        /// <param name="tuple">item1:委托金额 item2:委托类型</param>
        private bool OrderByAmount(Tuple<decimal, int> tuple)
        {
            // Item2 uses the quick-order types: 1 sell, 2 buy, 3 financing buy, 4 margin sell.
            // Only 1 and 4 count as sells.
            bool isSell = (tuple.Item2 == 1 || tuple.Item2 == 4);
            if (MarketData == null)
            {
                WindowManager.ShowMessage("股票" + SelectedStock.StockName + "未获取到行情", "交易终止");
                return false;
            }
            if (SelectedStock != null)
            {
                // The reference price falls back from the quote in steps. If bid equals ask and
                // both are nonzero, a buy uses the ask and a sell uses the bid. Otherwise the last
                // deal price is used if it is nonzero, and otherwise the previous close. Example:
                // bid 9.99, ask 10.01, deal 10.00 gives 10.00.
                decimal nPrice = MarketData.NPreClose;
                if (MarketData.N1BuyPrice == MarketData.N1SellPrice && MarketData.N1BuyPrice != 0 && MarketData.N1SellPrice != 0)
                {
                    nPrice = isSell ? MarketData.N1BuyPrice : MarketData.N1SellPrice;
                }
                else if (MarketData.NDealPrice != 0)
                {
                    nPrice = MarketData.NDealPrice;
                }
                // A decimal keeps its scale in ToString, so a three-digit stock quoted as 1.230
                // ends in "0" and is priced with two digits instead.
                bool isEndZero = nPrice.ToString().EndsWith("0");
                var priceDigits = SelectedStock.PriceDigits;
                if (priceDigits == 3 && isEndZero)
                    priceDigits = 2;
                // The reference price is moved by QuickRebate percent, up for buys and down for
                // sells. It is then passed to GetPrice with the chosen digit count.
                StockPrice = StockHelper.GetPrice(!isSell ?
                    nPrice * (1 + CustomSetting.QuickRebate / 100) :
                    nPrice * (1 - CustomSetting.QuickRebate / 100), priceDigits);
                // A buy is capped at the limit-up price unless that limit is 0. A sell is raised
                // to the limit-down price.
                StockPrice = !isSell ?
                    //买入价格要小于等于涨停板
                    (MarketData.NHighLimit == 0 ? StockPrice : Math.Min(StockPrice, MarketData.NHighLimit)) :
                    //卖出价格要大于等于跌停板
                    Math.Max(StockPrice, MarketData.NLowLimit);

                // Capacity depends on price, so StockSum is fetched again at the final StockPrice
                // before the quantity is sized.
                StockSum = StockManager.GetStockSum(SelectedStock.MarketID, SelectedStock.StockCode, StockPrice, SelectedStock.AllowMargin);

                // Item1 is in units of 10,000, so 2.5 becomes 25,000.
                var amount = tuple.Item1 * 10000;
                if (!isSell)//买入计算费率
                {
                    var rate = CustomSetting.CommonSHTradeRate + CustomSetting.SHStockOtherRate + CustomSetting.SHTransferRate + CustomSetting.StampTax;

                    // The buy quantity starts at 0 and is set only when a fund is loaded and the
                    // type is 2 or 3.
                    OrderQuantity = 0;
                    if (_fund != null)
                    {
                        if (tuple.Item2 == 2)
                        {
                            // The cash cap reserves the fee rate. Example: amount 25,000, Fundavl
                            // 20,000 and rate 0.001 give min(25,000, about 19,980.02). At price 10
                            // that is about 1,998 shares, which is then capped by AvailableBuy.
                            amount = Math.Min(amount, _fund.Fundavl / (1 + rate));
                            if (StockSum != null)
                            {
                                OrderQuantity = amount / StockPrice > StockSum.AvailableBuy ? StockSum.AvailableBuy : amount / StockPrice;
                            }
                        }
                        else if (tuple.Item2 == 3)
                        {
                            // Financing buys use 99.7 percent of AvailableMargin, which QueryFund
                            // or FundChanged computed, and are capped by FinancingBuy.
                            amount = Math.Min(amount, _fund.AvailableMargin * 0.997m);
                            if (StockSum != null)
                            {
                                OrderQuantity = amount / StockPrice > StockSum.FinancingBuy ? StockSum.FinancingBuy : amount / StockPrice;
                            }
                        }
                    }

                    // The buy quantity is passed through GetQuantity with the stock's minimum lot.
                    // For type 2 or 3 with no fund or no StockSum, it stays 0 and DoOrder refuses
                    // the order.
                    OrderQuantity = StockHelper.GetQuantity(OrderQuantity, (int)SelectedStock.MinQuantity);
                    // Only buys reach this prompt. Its answer decides whether DoOrder later
                    // accepts a quantity above MaxQuantity.
                    if (OrderQuantity > MaxQuantity)
                    {
                        if (WindowManager.Confirm("委托数量超过100万,是否拆单", delayClose: 10))
                        {
                            IsAutoDisassemble = true;
                        }
                        else
                        {
                            IsAutoDisassemble = false;
                        }
                    }
                }
                if (isSell)
                {
                    // If StockSum is null, the raw quotient stays as the sell quantity.
                    OrderQuantity = amount / StockPrice;
                    if (tuple.Item2 == 1)
                    {
                        if (StockSum != null)
                        {

                            // When the request meets or exceeds the sellable amount, the whole
                            // Available is used unchanged, odd lot included. DoOrder accepts a
                            // remainder equal to Available's own. Example: Available 1,250 and a
                            // request worth 2,000 gives 1,250, whose remainder of 50 matches.
                            if (StockSum.Available <= OrderQuantity)
                                OrderQuantity = StockSum.Available;
                            else
                                OrderQuantity = StockHelper.GetQuantity(OrderQuantity, (int)SelectedStock.MinQuantity);
                        }
                    }
                    else
                    {
                        if (StockSum != null)
                        {

                            // Margin sells are capped by MarginSell in the same way.
                            if (StockSum.MarginSell <= OrderQuantity)
                                OrderQuantity = StockSum.MarginSell;
                            else
                                OrderQuantity = StockHelper.GetQuantity(OrderQuantity, (int)SelectedStock.MinQuantity);

                        }
                    }
                }

            }
            // Returns false only when there is no quote. The quick-order handlers stop on false.
            return true;
        }
        /// <summary>
        /// 计算委托量
        /// </summary>
        /// <param name="tuple">item1:委托数量 item2:委托类型</param>
        private bool OrderByQuantity(Tuple<decimal, int> tuple)
        {
            // Same type codes and the same price derivation as OrderByAmount. Item1 is a share
            // count here, not an amount.
            bool isSell = (tuple.Item2 == 1 || tuple.Item2 == 4);
            if (MarketData == null)
            {
                WindowManager.ShowMessage("股票" + SelectedStock.StockName + "未获取到行情", "交易终止");
                return false;
            }
            if (SelectedStock != null)
            {
                decimal nPrice = MarketData.NPreClose;
                if (MarketData.N1BuyPrice == MarketData.N1SellPrice && MarketData.N1BuyPrice != 0 && MarketData.N1SellPrice != 0)
                {
                    nPrice = isSell ? MarketData.N1BuyPrice : MarketData.N1SellPrice;
                }
                else if (MarketData.NDealPrice != 0)
                {
                    nPrice = MarketData.NDealPrice;
                }

                bool isEndZero = nPrice.ToString().EndsWith("0");
                var priceDigits = SelectedStock.PriceDigits;
                if (priceDigits == 3 && isEndZero)
                    priceDigits = 2;
                StockPrice = StockHelper.GetPrice(!isSell ?
                    nPrice * (1 + CustomSetting.QuickRebate / 100) :
                    nPrice * (1 - CustomSetting.QuickRebate / 100), priceDigits);

                StockPrice = !isSell ?
                    //买入价格要小于等于涨停板
                    (MarketData.NHighLimit == 0 ? StockPrice : Math.Min(StockPrice, MarketData.NHighLimit)) :
                    //卖出价格要大于等于跌停板
                    Math.Max(StockPrice, MarketData.NLowLimit);

                StockSum = StockManager.GetStockSum(SelectedStock.MarketID, SelectedStock.StockCode, StockPrice, SelectedStock.AllowMargin);

                if (!isSell)//买入计算费率
                {
                    var rate = CustomSetting.CommonSHTradeRate + CustomSetting.SHStockOtherRate + CustomSetting.SHTransferRate + CustomSetting.StampTax;

                    // With no fund or no StockSum the quantity stays 0 and DoOrder refuses the order.
                    OrderQuantity = 0;
                    if (_fund != null)
                    {
                        if (tuple.Item2 == 2)
                        {
                            if (StockSum != null)
                            {
                                // The requested shares are capped by AvailableBuy, or by
                                // FinancingBuy for type 3, before being passed through GetQuantity
                                // with MinQuantity.
                                OrderQuantity = StockHelper.GetQuantity(Math.Min(tuple.Item1, StockSum.AvailableBuy), (int)SelectedStock.MinQuantity);
                            }
                        }
                        else if (tuple.Item2 == 3)
                        {
                            if (StockSum != null)
                            {
                                OrderQuantity = StockHelper.GetQuantity(Math.Min(tuple.Item1, StockSum.FinancingBuy), (int)SelectedStock.MinQuantity);
                            }
                        }
                    }
                }

                if (isSell)
                {
                    // A sell starts from the requested shares. It is then capped by Available or
                    // MarginSell exactly as in OrderByAmount.
                    OrderQuantity = tuple.Item1;
                    if (tuple.Item2 == 1)
                    {
                        if (StockSum != null)
                        {
                            if (StockSum.Available <= OrderQuantity)
                                OrderQuantity = StockSum.Available;
                            else
                                OrderQuantity = StockHelper.GetQuantity(OrderQuantity, (int)SelectedStock.MinQuantity);

                        }
                    }
                    else
                    {
                        if (StockSum != null)
                        {
                            if (StockSum.MarginSell <= OrderQuantity)
                                OrderQuantity = StockSum.MarginSell;
                            else
                                OrderQuantity = StockHelper.GetQuantity(OrderQuantity, (int)SelectedStock.MinQuantity);
                        }
                    }
                }

                // The prompt checks the final quantity, for buys and sells alike.
                if (OrderQuantity > MaxQuantity)
                {

                    // Accepting lets DoOrder split the quantity into DisassembleQuantity chunks.
                    // Declining makes DoOrder refuse it.
                    if (WindowManager.Confirm("委托数量超过100万,是否拆单", delayClose: 10))
                    {
                        IsAutoDisassemble = true;
                    }
                    else
                    {

                        IsAutoDisassemble = false;
                    }
                }
            }
            return true;
        }

        private void ClearStock()
        {
            // Only rows whose check box is set are passed to the clear-position window.
            var assets = StockSource.Where(item => item.IsSelected).ToArray();
            if (assets == null || assets.Length == 0)
            {
                WindowManager.ShowMessage(LocaleHelper.GetString("LStockNotSelected"));
                return;
            }
            // Clearing is a common sell: flag "S" with credit type "0".
            ShowClearWindow("一键清仓", assets, "S", "0");
        }

        /// <summary>
        /// 一键清仓窗口
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="assets">对象集合</param>
        /// <param name="bsflag">委托方式</param>
        /// <param name="credittype">委托类型</param>
        private void ShowClearWindow(string title, IEnumerable<StockAsset> assets, string bsflag, string credittype)
        {
            // The height grows 28 per asset from 180 and stops at 600. For example, 5 assets give
            // 320, and 15 or more give 600.
            double height = Math.Min(180 + 28 * assets.Count(), 600);
            Popup popup = WindowManager.GetOrCreateWindow("ClearAssets", title, 860, height);
            // The chosen assets and the order flags are handed to ClearPositionView, which is
            // placed inside the popup.
            popup.ControlContent = new ClearPositionView(assets, bsflag, credittype);
            popup.Show(false);
        }

        /// <summary>
        /// 快捷委托（数量）
        /// </summary>
        /// <param name="quickOrder">item1:类型 1:卖出 2:买入 3:融资买入 4:融券卖出 item2:数量</param>
        private void DoQuickQuantityOrder(Tuple<int, decimal> quickOrder)
        {
            // The event tuple carries the type first and the quantity second, so the items are
            // swapped for OrderByQuantity. Price, quantity and StockSum are updated even when a
            // later check stops the order.
            if (!OrderByQuantity(new Tuple<decimal, int>(quickOrder.Item2, quickOrder.Item1)))
                return;

            // Financing buys and margin sells are refused for stocks whose AllowFinance is false.
            if (3 == quickOrder.Item1 | 4 == quickOrder.Item1)//判断股票是否支持融资融券
            {
                if (!SelectedStock.AllowFinance)
                {
                    WindowManager.ShowMessage("股票" + SelectedStock.StockName + "不支持融资融券交易", "交易终止");
                    return;
                }
            }
            if (quickOrder.Item2 <= 0)
            {
                WindowManager.ShowMessage("股票买入金额不能为0", "交易终止");
                return;
            }

            // Each type maps to DoOrder flags: 1 is "S"/"0", 2 is "B"/"0", 3 is "B"/"1" and 4 is
            // "S"/"2". Other types are sized but never ordered.
            switch (quickOrder.Item1)
            {
                case 1:
                    DoOrder("S", "0");
                    break;
                case 2:
                    DoOrder("B", "0");
                    break;
                case 3:
                    DoOrder("B", "1");
                    break;
                case 4:
                    DoOrder("S", "2");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 快捷委托（金额）
        /// </summary>
        /// <param name="quickOrder">item1:类型 1:卖出 2:买入 3:融资买入 4:融券卖出 item2:金额</param>
        private void DoQuickAmountOrder(Tuple<int, decimal> quickOrder)
        {
            // Same flow as DoQuickQuantityOrder, except Item2 is an amount in units of 10,000,
            // which OrderByAmount turns into shares.
            if (!OrderByAmount(new Tuple<decimal, int>(quickOrder.Item2, quickOrder.Item1)))
                return;
            if (3 == quickOrder.Item1 || 4 == quickOrder.Item1)//判断股票是否支持融资融券
            {
                if (!SelectedStock.AllowFinance)
                {
                    WindowManager.ShowMessage("股票" + SelectedStock.StockName + "不支持融资融券交易", "交易终止");
                    return;
                }
            }
            // A zero or negative amount stops here after the sizing has already run.
            if (quickOrder.Item2 <= 0)//买入股票金额不能为0
            {
                WindowManager.ShowMessage("股票买入金额不能为0", "交易终止");
                return;
            }

            switch (quickOrder.Item1)
            {
                case 1:
                    DoOrder("S", "0");
                    break;
                case 2:
                    DoOrder("B", "0");
                    break;
                case 3:
                    DoOrder("B", "1");
                    break;
                case 4:
                    DoOrder("S", "2");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 用户通过键盘输入股票代码回调
        /// </summary>
        /// <param name="stock"></param>
        private void OnUserKeyBoard(StockInfoItem stock)
        {
            // Skipping an unchanged stock keeps SelectStock from resetting the price and
            // resubscribing. This matters because the timer republishes the same stock each
            // second.
            if (SelectedStock != stock)
            {
                SelectedStock = stock;
            }
        }

        private void SelectStock(StockInfoItem stock)
        {
            // Resetting the price lets the first pushed quote fill it in GetMarketData.
            StockPrice = 0;
            MarketData = MarketManager.GetMarketData(stock, false);
            // The subscription swap runs off the UI thread. It drops _oldStock, subscribes
            // SelectedStock as it is when the task runs, and then records that stock as the next
            // one to drop.
            TaskHelper.Run(() =>
            {
                UnsubscribeMarketData();
                SubscribeMarketData();
                _oldStock = SelectedStock;
            });
            if (windowView == null)
            {
                windowView = new FloatWindowView(stock.StockCode + ":" + stock.StockName);
                windowView.Show();
            }
            else
            {
                windowView.txtStockName.Text = stock.StockCode + ":" + stock.StockName;
                windowView.Show();
            }
            // Bounds are reset on every selection. The limit is 10 by default, 20 for IsKCStock,
            // and int.MaxValue for Fund_Reverse and Fund_ShortOpen.
            windowView.numericPriceFloat.Maximum = 10;
            // The up and down steps of the quantity boxes follow the stock's MinQuantity.
            windowView.sellQty.SmallChange = (double)stock.MinQuantity;
            windowView.buyQty.SmallChange = (double)stock.MinQuantity;

            if (stock.IsKCStock)
            {
                windowView.numericPriceFloat.Maximum = 20;
            }
            if (stock.FundType == FundType.Fund_Reverse || stock.FundType == FundType.Fund_ShortOpen)
            {
                windowView.numericPriceFloat.Maximum = int.MaxValue;
            }

            windowView.Topmost = true;
        }

        #region 加载数据

        /// <summary>
        /// 初始化Source数据
        /// </summary>
        private void InitSource()
        {
            // The pagers must exist before BindOrder and BindDeal, which read them.
            OrderFilterOption = new FilterOption("Order");
            DealFilterOption = new FilterOption("Deal");
            OrderPager = new PageInfo(20, BindOrder);
            DealPager = new PageInfo(20, BindDeal);

            BindPosition();
            BindOrder();
            BindCancelOrder();
            BindDeal();
            // QueryFund loads _fund in the background. Until it finishes, the buy sizing leaves
            // the quantity at 0.
            QueryFund();
        }

        private void SelectAllCancelOrderItem(bool isSelected)
        {
            // A list that is null or empty is left alone.
            if (CancelOrderSource != null && CancelOrderSource.Count > 0)
            {
                foreach (var item in CancelOrderSource)
                {
                    item.IsSelected = isSelected;
                }
            }

        }

        private void MarketServerConnected(bool isConnected)
        {
            // After a reconnect, positions, deals and orders are reloaded. The cancelable list is
            // not.
            if (isConnected)
            {
                BindPosition();
                BindDeal();
                BindOrder();
            }
        }

        private void GetMarketData(MarketRealData marketData)
        {
            // The subscription filter guarantees this quote belongs to SelectedStock.
            MarketData = marketData;

            // The first quote after a selection fills the price and moves focus to the quantity
            // box. Later quotes only update MarketData.
            if (StockPrice == 0)
            {
                StockPrice = MarketData.NDealPrice;
                _view.txtQuantity.Focus();
            }
        }

        //旧股票
        private StockInfoItem _oldStock;

        /// <summary>
        /// 取消旧代码订阅
        /// </summary>
        private void UnsubscribeMarketData()
        {
            //退订旧代码
            if (_oldStock != null)
            {
                // The service ID is looked up from the market of the stock that was subscribed
                // before.
                int serviceID = SipMarketApi.GetMarketServiceID(_oldStock.Market, false);
                GlobalCache.MdApi.UnsubscribeByCode(_oldStock.Market, _oldStock.StockCode, serviceID, false);
            }
        }
        /// <summary>
        /// 订阅新代码
        /// </summary>
        private void SubscribeMarketData()
        {
            if (SelectedStock != null)
            {
                int serviceID = SipMarketApi.GetMarketServiceID(SelectedStock.Market, false);
                // The new stock is subscribed on the service chosen for its own market.
                GlobalCache.MdApi.SubscribeByCode(SelectedStock.Market, SelectedStock.StockCode, 0, serviceID, false, false);
            }
        }

        /// <summary>
        /// Resetting StockSelectAll first also clears IsSelected on the grid's current rows through
        /// SelectAll, before the list is replaced in the background.
        /// </summary>
        private void BindPosition()
        {
            //全选复位
            StockSelectAll = false;

            TaskHelper.Run(() =>
            {
                StockSource = StockManager.GetStockShare("");
            }, ref _stockCTS);
        }

        private void BindOrder(int pageIndex = -1)
        {
            // -1 keeps the current page. The pager callback passes the page it moved to.
            if (pageIndex > -1) OrderPager.PageIndex = pageIndex;

            TaskHelper.Run(() =>
            {
                OrderSource = StrategyManager.GetStrategyOrder(_strategyNo, -1, -1, OrderPager, _account.FundID, false);
            }, ref _orderCTS);
        }

        private void BindCancelOrder()
        {
            // The field is written directly and the change raised by hand, so the check box clears
            // without running SelectAllCancelOrderItem on the old rows.
            _isCancelOrderChecked = false;
            RaisePropertyChanged("IsCancelOrderChecked");

            TaskHelper.Run(() =>
            {
                // This query uses a different overload from BindOrder, with the true flag and no
                // pager, so the whole cancelable list is loaded at once.
                CancelOrderSource = StrategyManager.GetStrategyOrder(_strategyNo, -1, -1, true, _account.FundID);
            }, ref _cancelOrderCTS);
        }

        private void BindDeal(int pageIndex = -1)
        {
            // Same paging rule as BindOrder: -1 keeps the current deal page.
            if (pageIndex > -1) DealPager.PageIndex = pageIndex;

            TaskHelper.Run(() =>
            {
                DealSource = StrategyManager.GetStrategyDeal(_strategyNo, -1, -1, DealPager, _account.FundID);
            }, ref _dealCTS);
        }

        private CancellationTokenSource _cancelOrderCTS;
        private CancellationTokenSource _dealCTS;

        /// <summary>
        /// Reprices every position row that has a stock from one batch quote request. Rows without
        /// a stock or without a quote are skipped.
        /// </summary>
        private void RefreshPosition()
        {
            decimal marketValue = 0;
            decimal profit = 0;
            if (StockPositionSource != null)
            {
                List<StockInfoItem> list = new List<StockInfoItem>();
                foreach (StockPositionItem item in StockPositionSource)
                {
                    if (item.SelectedStock == null)
                        continue;
                    list.Add(item.SelectedStock);
                }
                if (list.Count > 0)
                {
                    List<MarketRealData> dataList = MarketManager.GetMarketData(list);
                    foreach (StockPositionItem item in StockPositionSource)
                    {
                        if (item.SelectedStock == null)
                            continue;
                        var model = dataList.FirstOrDefault(p => p.MarketID == item.SelectedStock.MarketID && p.StockCode == item.SelectedStock.StockCode);
                        if (model == null)
                            continue;
                        decimal price = model.NDealPrice;
                        if (price == 0)
                            price = StockHelper.GetStockPrice(model, 14);
                        item.Price = price;
                        item.MarketValue = item.Quantity * item.Price;

                        marketValue += item.MarketValue;

                        // Profit is only computed for a positive cost price, which also keeps the
                        // rate's divisor nonzero. Example: cost 8, price 10 and 1,000 shares give
                        // a profit of 2,000 and a rate of 2,000 / 8,000 = 0.25.
                        if (item.CostPrice > 0)
                        {
                            item.Profit = (item.Price - item.CostPrice) * item.Quantity;
                            profit += item.Profit;
                            item.ProfitRate = item.Profit / (item.CostPrice * item.Quantity);
                        }
                    }
                }
            }
        }

        private void SelectAll(DataItemCollection source, bool isSelected)
        {
            if (source != null && source.Count > 0)
            {
                // Every row of the grid must be a StockAsset for this cast to hold.
                foreach (StockAsset obj in source)
                {
                    obj.IsSelected = isSelected;
                }
            }
        }

        #endregion

        #region 股票交易

        /// <summary>
        /// 委托
        /// </summary>
        private void DoOrder(string flag, string creditType)
        {
            // Checks run in order, and the first failure shows its message and stops: stock,
            // quantity, limit, price, chunk size, chunk lot, then the lot rule for FundType.Stock.
            // Example: a chunk size of 150 fails because 150 % 100 = 50.
            if (SelectedStock == null)
            {
                WindowManager.ShowMessage("请选择证券代码");
                return;
            }

            if (OrderQuantity <= 0)
            {
                WindowManager.ShowMessage("委托数量不能为零");
                return;
            }

            // Above MaxQuantity, the order goes through only when splitting was switched on,
            // normally through the over-limit prompt.
            if (OrderQuantity > MaxQuantity && !IsAutoDisassemble)
            {
                WindowManager.ShowMessage($"委托数量不能超过{MaxQuantity:N0}");
                return;
            }

            if (StockPrice <= 0)
            {
                WindowManager.ShowMessage("委托价格不能为零");
                return;
            }

            if (DisassembleQuantity <= 0)
            {
                WindowManager.ShowMessage("请填写拆单数量");
                return;
            }

            if (DisassembleQuantity % QuantityUnit > 0)
            {
                WindowManager.ShowMessage($"拆单数量必须是{QuantityUnit}的整数倍");
                return;
            }

            if (SelectedStock.FundType == FundType.Stock)
            {
                // Only FundType.Stock is held to the lot rules. Other fund types skip them.
                decimal value = OrderQuantity % QuantityUnit;
                if (flag == "S" && creditType != "2")
                {
                    // A common sell may carry an odd remainder only if it equals the remainder of
                    // StockSum.Available. Example: Available 1,250 allows 250 (50 equals 50) but
                    // rejects 230 (30 is not 50). Buys and margin sells must be whole lots.
                    decimal odd = (StockSum != null) ? StockSum.Available % QuantityUnit : 0;

                    if (value > 0 && value != odd)
                    {
                        WindowManager.ShowMessage("委托数量零股不合法");
                        return;
                    }
                }
                else if (value > 0)
                {
                    WindowManager.ShowMessage($"委托数量必须是{QuantityUnit}的整数倍");
                    return;
                }
            }

            // The price is passed to GetPrice with 3 digits. This value is used in the
            // confirmation text and in every chunk.
            decimal price = StockHelper.GetPrice(StockPrice, 3);
            if (!CustomSetting.OrderWithoutConfirm)
            {
                string key = "";
                // The confirmation text depends on the order: one text for buys, one for sells of
                // a reverse repurchase code, and one for other sells.
                if (flag == "B")
                {
                    key = "LBuyOrderConfirm";
                }
                else if (MarketManager.IsReverseRepurchase(SelectedStock.StockCode, SelectedStock.Market))
                {
                    key = "LReverseRepurchaseConfirm";
                }
                else
                {
                    key = "LSellOrderConfirm";
                }
                if (!WindowManager.Confirm(LocaleHelper.GetString(key, SelectedStock.StockName, OrderQuantity, SelectedStock.UnitName, price), "确认委托", delayClose: 10))
                {
                    return;
                }
            }
            // The order runs on a background task that shares _orderCTS with BindOrder. Every chunk
            // goes to the stock selected now, even if the selection changes while sending.
            var orderStock = SelectedStock;
            TaskHelper.Run(() =>
            {
                try
                {
                    GenericResult<StockOrder> result = new GenericResult<StockOrder>();
                    List<string> errors = new List<string>();
                    // The total is read from OrderQuantity when the task starts, not when the
                    // command was issued.
                    decimal totalQuantity = OrderQuantity;

                    string credit = "";

                    while (totalQuantity > 0)
                    {
                        // Each chunk is the smaller of the remainder and DisassembleQuantity. The
                        // remainder is reduced before sending, so a failed chunk is not retried.
                        decimal quantity = Math.Min(totalQuantity, DisassembleQuantity);
                        totalQuantity -= quantity;
                        //是信用账户才进行信用、普通卖出查询
                        if (flag == "S" && creditType == "0" && AccountManager.IsCreditAccount(""))
                        {
                            // For common sells on a credit account, each chunk is first checked
                            // with QueryFundSell. credit keeps the last successful answer across
                            // chunks and decides the notice below.
                            var selldata = StockApi.QueryFundSell(AccountManager.GetSecuID(orderStock.MarketID), _account.FundID, orderStock.MarketID, orderStock.StockCode, flag, price, quantity);
                            if (selldata.IsSuccess)
                            {
                                credit = selldata.Result.ToString();
                            }
                        }
                        result = TradeHelper.OrderStock(_account.CreditFlag, orderStock.MarketID, orderStock.StockCode, flag, price, quantity, creditType);

                        // A failure is recorded and the loop moves on to the remaining chunks.
                        if (!result.IsSuccess)
                        {
                            errors.Add(result.Error);
                        }
                        else if (creditType == "0")
                        {
                            // Accepted common orders are deducted locally until the next reload. A
                            // buy lowers Fundavl by price × quantity with no fees, floored at 0.
                            // Example: 50,000 − 1,000 × 10.5 = 39,500. AddDealRows adds it back on
                            // cancel reports.
                            if (flag == "B")
                            {
                                if (_fund != null)
                                {
                                    _fund.Fundavl = Math.Max(_fund.Fundavl - (price * quantity), 0);
                                }
                            }
                            else
                            {
                                // A common sell lowers AvailableQuantity on the matching
                                // StockSource row, floored at 0.
                                var stock = StockSource.FirstOrDefault(p => p.MarketID == orderStock.MarketID && p.StockCode == orderStock.StockCode);
                                if (stock != null)
                                {
                                    stock.AvailableQuantity = Math.Max(stock.AvailableQuantity - quantity, 0);
                                }
                            }
                        }

                        if (result.IsSuccess && credit == "2")
                        {
                            StockManager.PublishNotice($"委托序号为{result.Result.Ordersno}的委托，因账号存在融资负债，本次委托由普通卖出调整为卖券还款", result.Result.CreatedOn);
                        }
                    }

                    // All chunk errors are shown together. The success path runs only when no
                    // chunk failed.
                    if (errors.Count > 0)
                    {
                        WindowManager.ShowMessage(errors);
                    }
                    else
                    {
                        // result holds the outcome of the last chunk, so the success text shows the
                        // last order number.
                        string text = LocaleHelper.GetString("LOrderSuccessMessage", result.Result.Ordersno);
                        if (credit == "2")
                        {
                            text += "\r\n因账号存在融资负债，本次委托由普通卖出调整为卖券还款";
                        }

                        // The success box appears only when confirmations are on and the whole
                        // order fit in one chunk.
                        if (!CustomSetting.OrderWithoutConfirm && OrderQuantity <= DisassembleQuantity)
                        {
                            WindowManager.ShowMessage(text);
                        }
                    }
                    // The task runs off the UI thread, so focus is moved back to the code box
                    // through the dispatcher.
                    ThreadDispatcher.Invoke(() =>
                    {
                        _view.txtStockCode.Focus();
                    });
                }
                catch (Exception ex)
                {
                    // Any exception in the send loop is logged and shown, which also skips the
                    // focus change.
                    LogHelper.Error("快捷委托异常", ex);
                    WindowManager.ShowMessage("委托发生异常：" + ex.Message);
                }
            }, ref _orderCTS);
        }

        public void CancelOrder(object arg)
        {
            // Only checked rows that are not already canceled are sent.
            List<StockOrder> list = CancelOrderSource.Where(item => item.IsSelected && !item.IsCancel).ToList();
            if (list == null || list.Count == 0)
            {
                WindowManager.ShowMessage(LocaleHelper.GetString("LOrderNotSelected"));
                return;
            }

            if (!WindowManager.Confirm(LocaleHelper.GetString("LCancelOrderConfirm"), LocaleHelper.GetString("LCancelConfirm"), delayClose: 10)) return;

            // The cancel button stays disabled until TradeHelper.CancelOrder returns for the whole
            // list.
            IsCancelEnabled = false;
            TaskHelper.Run(() =>
            {
                TradeResult result = TradeHelper.CancelOrder(list);
                if (result.IsSuccess)
                {
                    WindowManager.ShowMessage(LocaleHelper.GetString("LCancelSuccess"));
                }
                else
                {
                    WindowManager.ShowMessage(result.Errors);
                }
                IsCancelEnabled = true;
            });
        }

        #endregion

        private void AddOrderRows(CacheResult<StockOrder> cache)
        {
            // Pushed orders are merged by StockHelper.AddOrderRows into the cancelable and order
            // lists and the order pager, together with the current check state.
            Quant.Services.StockHelper.AddOrderRows(cache, CancelOrderSource, OrderSource, OrderPager, null, null, IsCancelOrderChecked);
        }
        /// <summary>
        /// Null until QueryFund completes. It is replaced by FundChanged and adjusted in place by
        /// DoOrder and AddDealRows. The buy sizing treats null as no capacity.
        /// </summary>
        private StockFund _fund;

        private void QueryFund()
        {
            TaskHelper.Run(() =>
            {
                // For credit accounts, AvailableMargin becomes the smaller of available credit and
                // available margin. Example: 80,000 and 50,000 give 50,000.
                _fund = StockManager.GetStockFund("");

                if (_account.IsCreditAccount)
                {
                    decimal credit = StockManager.GetAvailableCredit("0", _account.FundID);
                    decimal margin = StockManager.GetAvailableMargin("0", AccountManager.GetSecuID("1", _account.FundID), "1", "600000", _account.FundID);
                    _fund.AvailableMargin = Math.Min(credit, margin);
                }
            });
        }

        private void FundChanged(StockFund fund)
        {
            // The pushed fund object replaces the current one. For credit accounts its
            // AvailableMargin is then recomputed in the background, the same way QueryFund does
            // it.
            _fund = fund;

            if (_account.IsCreditAccount)
            {
                TaskHelper.Run(() =>
                {
                    decimal credit = StockManager.GetAvailableCredit("0", _account.FundID);
                    decimal margin = StockManager.GetAvailableMargin("0", AccountManager.GetSecuID("1", _account.FundID), "1", "600000", _account.FundID);
                    _fund.AvailableMargin = Math.Min(credit, margin);
                });
            }
        }

        private void AddDealRows(CacheResult<StockDeal> cache)
        {
            // The loop runs when the batch holds at least one cancel, amend or fill report.
            var deals = cache.List.Where(p => p.MatchType == MatchType.Cancelt || p.MatchType == MatchType.Amending || p.MatchType == MatchType.Partcanceled || p.MatchType == MatchType.Success).ToList();
            if (deals.Count > 0)
            {
                for (int i = 0; i < cache.List.Count; i++)
                {
                    var deal = cache.List[i];
                    // Cancel, amending and partial-cancel reports return what DoOrder deducted for
                    // common orders. A buy adds OrderPrice × MatchQuantity back to Fundavl, and a
                    // sell adds MatchQuantity back to the matching row's AvailableQuantity.
                    if (deal.MatchType == MatchType.Cancelt || deal.MatchType == MatchType.Amending || deal.MatchType == MatchType.Partcanceled)
                    {
                        if (deal.BsFlag == "B" && deal.CreditType=="0" && _fund != null)
                        {
                            _fund.Fundavl += (deal.OrderPrice * deal.MatchQuantity);
                        }
                        else if (deal.BsFlag == "S" && deal.CreditType == "0" && StockSource != null)
                        {
                            var stock = StockSource.FirstOrDefault(p => p.MarketID == deal.Market && p.StockCode == deal.StockCode);
                            if (stock != null)
                            {
                                stock.AvailableQuantity += deal.MatchQuantity;
                            }
                        }
                    }
                    else if (deal.MatchType == MatchType.Success)
                    {
                        // A fill of a buy that is not a margin sell adds the matched shares to the
                        // position row's StockQuantity.
                        if (deal.BsFlag == "B" && deal.CreditType != "2" && StockSource != null)
                        {
                            var stock = StockSource.FirstOrDefault(p => p.MarketID == deal.Market && p.StockCode == deal.StockCode);
                            if (stock != null)
                            {
                                stock.StockQuantity += deal.MatchQuantity;
                            }
                        }
                    }
                }
            }


            // Every push, whether or not it changed local figures, is merged into the cancelable,
            // order and deal lists and the deal pager.
            StockHelper.AddDealRows(cache, null, CancelOrderSource, OrderSource, DealSource, DealPager);
        }
    }
}
