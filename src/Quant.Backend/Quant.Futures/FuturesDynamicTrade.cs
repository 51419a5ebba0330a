/*
 * Watches a stock index and one futures contract and places an order when the stock account's
 * value, less the value of the contracts counted in _sellNumbers, converts to a contract count
 * above an upper or below a lower threshold. A one-second timer drives ExecuteMonitor, which works
 * in one of two modes chosen by _isCheckTrade: computing the count and ordering, or checking
 * whether the placed order has traded. Quote events replace the cached quotes, and trade-return
 * events update _sellNumbers and record the fill of the current order. An order still unfilled
 * after about ten checks is cancelled and resubmitted once. A second miss, a failed order or
 * cancel, a zero index price, or a count between the thresholds without continuous monitoring
 * stops the strategy through Dispose.
 */
using System;
using System.Timers;
using Microsoft.Practices.Prism.Events;
using Quant.CTPTradeAdapter;
using Quant.CTPTradeAdapter.Events;
using Quant.CTPTradeAdapter.Model;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core;
using Quant.Framework;
using Quant.Services;

namespace Quant.Futures
{
    public class FuturesDynamicTrade : IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds, so ExecuteMonitor runs about once a second.
        /// </summary>
        private double _timerInterval = 1000;
        private StockInfoItem _stockInfo;
        private InstrumentInfo _futureInfo;
        private OrderParameter _upOrderParam;
        private OrderParameter _downOrderParam;
        /// <summary>
        /// Thresholds in contracts: a count above _upConvertNumbers sends _upOrderParam, a count
        /// below _downConvertNumbers sends _downOrderParam.
        /// </summary>
        private decimal _upConvertNumbers;
        private decimal _downConvertNumbers;
        private decimal _convertNumbers;
        /// <summary>
        /// Contract count subtracted in the conversion; buy-open fills on this contract raise it
        /// and sell-close fills lower it.
        /// </summary>
        private decimal _sellNumbers;
        /// <summary>
        /// When false, the strategy stops as soon as the count lies strictly between the two
        /// thresholds.
        /// </summary>
        private bool _isContinueMonitor;
        /// <summary>
        /// Whether the one resubmit after a cancel is still allowed; SupplyOrder clears it and a
        /// fill sets it again.
        /// </summary>
        private bool _isSupplyOrder = true;
        private int _strategyNo;

        private StockIndexData _stockIndexData;
        private MarketRealData _futureMarketData;
        private Timer _timer;
        /// <summary>
        /// Switches ExecuteMonitor from the conversion step to CheckTrade once an order has been
        /// accepted.
        /// </summary>
        private bool _isCheckTrade;
        /// <summary>
        /// Check ticks since the current order was accepted; every accepted order resets it to
        /// zero.
        /// </summary>
        private int _checkTradeTimes;
        /// <summary>
        /// The order being watched; TradeReturn matches fills to it by OrderSysID.
        /// </summary>
        private OrderInfo _orderInfo;
        /// <summary>
        /// Fill of the current order, null until one arrives; each conversion tick clears it before
        /// a new order can be sent.
        /// </summary>
        private TradeInfo _tradeInfo;

        /// <summary>
        /// Both order parameters get OrderRef "_" plus the strategy number, the same form
        /// SupplyOrder uses for the resubmit.
        /// </summary>
        public FuturesDynamicTrade(StockInfoItem stockInfo, InstrumentInfo futureInfo, OrderParameter upOrderParam, OrderParameter downOrderParam, decimal upConvertNumbers, decimal downConvertNumbers, bool isContinueMonitor,decimal sellNumbers, int strategyNo)
        {
            this._stockInfo = stockInfo;
            this._futureInfo = futureInfo;
            this._upOrderParam = upOrderParam;
            this._downOrderParam = downOrderParam;
            this._upConvertNumbers = upConvertNumbers;
            this._downConvertNumbers = downConvertNumbers;
            this._isContinueMonitor = isContinueMonitor;
            this._sellNumbers = sellNumbers;
            this._strategyNo = strategyNo;
            _upOrderParam.OrderRef = "_" + strategyNo;
            _downOrderParam.OrderRef = "_" + strategyNo;

            //订阅成交事件
            Framework.ServiceProvider.GetEvent<TradeReturnEvent>().Subscribe(TradeReturn, ThreadOption.PublisherThread, true, p => futureInfo != null && p.InstrumentID == futureInfo.InstrumentID);
            //订阅行情接口
            Framework.ServiceProvider.GetEvent<StockIndexDataChangedEvent>().Subscribe(IndexDataChanged, ThreadOption.PublisherThread, false, p => p.StockCode == _stockInfo.StockCode);
            // The third argument is Prism's keepSubscriberReferenceAlive: the trade-return
            // subscription holds this object strongly, the two quote subscriptions only weakly;
            // all handlers run on the publishing thread.
            Framework.ServiceProvider.GetEvent<MarketDataChangedEvent>().Subscribe(MarketDataChanged, ThreadOption.PublisherThread, false, p => p.StockCode == _futureInfo.InstrumentID);
            // Called only here, so Start after Stop restarts the timer without subscribing the
            // feed again.
            SubscribeMarketData();
        }


        /// <summary>
        /// 成交返回
        /// </summary>
        /// <param name="param"></param>
        private void TradeReturn(TradeInfo param)
        {
            // Other direction and flag pairs leave the count unchanged; for example, a buy-open
            // fill of 2 contracts adds 2, a later sell-close fill of 1 takes 1 away.
            if (param.Direction == DirectionType.Buy && param.OpenCloseFlag == OpenCloseFlag.Open)
            {
                this._sellNumbers += param.TradeQuantity;
            }
            if (param.Direction == DirectionType.Sell && param.OpenCloseFlag == OpenCloseFlag.Close)
            {
                this._sellNumbers -= param.TradeQuantity;
            }
            // Only a fill of the watched order is kept, and CheckTrade treats any non-null value
            // as the order having traded.
            if (this._orderInfo != null && this._orderInfo.OrderSysID == param.OrderSysID)
            {
                this._tradeInfo = param;
            }
        }

        /// <summary>
        /// 订阅行情事件
        /// </summary>
        private void SubscribeMarketData()
        {
            // Snapshots taken before the feed starts, so the first tick can compute without
            // waiting for a push; if either is null, CalculateConvertNumbers fetches it again.
            _stockIndexData = MarketManager.GetIndexData(_stockInfo.StockCode, _stockInfo.Market, false);
            _futureMarketData = MarketManager.GetFuturesMarketData(_futureInfo.InstrumentID, _futureInfo.ExchangeID, false);

            // The last argument, 0 for the index and 1 for the contract, is the same value
            // UnSubscribeMarketData passes when unsubscribing.
            GlobalCache.MdApi.SubscribeByCode(_stockInfo.Market, _stockInfo.StockCode, 0, 0);
            GlobalCache.MdApi.SubscribeByCode(_futureInfo.ExchangeID, _futureInfo.InstrumentID, 0, 1);

        }
        
        /// <summary>
        /// 取消订阅行情事件
        /// </summary>
        private void UnSubscribeMarketData()
        {
            GlobalCache.MdApi.UnsubscribeByCode(_stockInfo.Market,_stockInfo.StockCode, 0);
            GlobalCache.MdApi.UnsubscribeByCode(_futureInfo.ExchangeID, _futureInfo.InstrumentID, 1);
        }

        private void IndexDataChanged(StockIndexData indexdata)
        {
            // Replaces the cached quote wholesale; the timer-driven conversion reads whatever
            // value is current.
            this._stockIndexData = indexdata;
        }

        private void MarketDataChanged(MarketRealData marketdata)
        {
            this._futureMarketData = marketdata;
        }

        public void Start()
        {
            AddStrategyLog("开始监控...");
            StartMonitor();
        }

        /// <summary>
        /// Stopping any existing timer first keeps at most one timer per instance; the direct call
        /// runs the first tick at once instead of one interval later. The order callbacks also call
        /// this to resume in check mode.
        /// </summary>
        public void StartMonitor()
        {
            this.StopMonitor();
            this._timer = new Timer();
            this._timer.Interval = this._timerInterval;
            this._timer.Elapsed += ExecuteMonitor;
            this._timer.Start();
            this.ExecuteMonitor(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dropping the reference lets StartMonitor make a fresh timer; a tick already running
        /// still finishes.
        /// </summary>
        private void StopMonitor()
        {
            if (this._timer != null)
            {
                this._timer.Stop();
                this._timer = null;
            }
        }

        private void ExecuteMonitor(object sender, EventArgs e)
        {
            if (!_isCheckTrade)
            {

                // The conversion and order placing run inside TaskHelper.Run rather than directly
                // in the timer's Elapsed handler.
                TaskHelper.Run(() =>
                {
                    _tradeInfo = null;
                    if (!CalculateConvertNumbers())
                    {
                        return;
                    }

                    //根据当前折合的期货合约手数和参数中设定的手数对比，符合条件则开始调仓
                    if (_convertNumbers > _upConvertNumbers)
                    {

                        // The timer stops before the order is sent so no further tick can send a
                        // second order while this one awaits its callback; the callback restarts
                        // it in check mode.
                        StopMonitor();
                        var direction = ConverterHelper.GetInsertOrderDirection(_upOrderParam.Direction,
                                                                                _upOrderParam.OpenCloseFlag);
                        var upContent = string.Format(
                            "折合合约份数 {0} 大于 {1} 份，合约代码：{2}，报单方向：{3}，报单数量：{4}，报单价格：{5}，开始报单", 
                            _convertNumbers, _upConvertNumbers, _upOrderParam.InstrumentID, direction,
                            _upOrderParam.Quantity, _upOrderParam.Price);
                        AddStrategyLog(upContent);
                        //开始报单
                        FuturesManager.OrderInsert(new DataCallback<OrderInfo>(result =>
                            {
                                if (result.IsSuccess)
                                {
                                    // A reported success with no exchange order number is treated
                                    // as a failed order and stops the strategy.
                                    if (String.IsNullOrEmpty(result.Result.OrderSysID))
                                    {
                                        AddStrategyLog("异常停止，报单无效", "", true);
                                        this.Dispose();
                                        return;
                                    }
                                    _orderInfo = result.Result;
                                    //报单成功，开始检查成交

                                    upContent = string.Format("合约代码：{0} 报单成功，报单编号：{1}，开始检查成交",
                                                              result.Result.InstrumentID, result.Result.OrderSysID);
                                    AddStrategyLog(upContent);
                                    // With the flag set and the counter at zero, every tick of the
                                    // new timer goes to CheckTrade.
                                    _isCheckTrade = true;//开始检查成交
                                    _checkTradeTimes = 0;
                                    this.StartMonitor();    
                                }
                                else
                                {
                                    upContent = string.Format("合约代码：{0} 报单失败", _upOrderParam.InstrumentID);
                                    AddStrategyLog(upContent, result.Error, true);
                                    AddStrategyLog("异常停止，报单失败", "", true);
                                    this.Dispose();
                                }
                            }), this._upOrderParam);

                    }

                    else if (_convertNumbers < _downConvertNumbers)
                    {

                        // Same sequence as the upper branch, using the lower threshold and
                        // _downOrderParam.
                        StopMonitor();
                        var direction = ConverterHelper.GetInsertOrderDirection(_downOrderParam.Direction,
                                                                                _downOrderParam.OpenCloseFlag);
                        var downContent = string.Format("折合合约份数 {0} 小于 {1} 份，合约代码：{2}，报单方向：{3}，报单数量：{4}，报单价格：{5}，开始报单", _convertNumbers, _downConvertNumbers,_downOrderParam.InstrumentID, direction, _downOrderParam.Quantity, _downOrderParam.Price);
                        AddStrategyLog(downContent);
                        //开始报单
                        FuturesManager.OrderInsert(new DataCallback<OrderInfo>(result =>
                        {
                            if (result.IsSuccess)
                            {
                                if (String.IsNullOrEmpty(result.Result.OrderSysID))
                                {
                                    AddStrategyLog("异常停止，报单无效", "", true);
                                    this.Dispose();
                                    return;
                                }
                                _orderInfo = result.Result;
                                //报单成功，开始检查成交

                                downContent = string.Format("合约代码：{0} 报单成功，报单编号：{1}，开始检查成交",
                                                          result.Result.InstrumentID, result.Result.OrderSysID);
                                AddStrategyLog(downContent);
                                _isCheckTrade = true;//开始检查成交
                                _checkTradeTimes = 0;
                                this.StartMonitor(); 
                            }
                            else
                            {
                                downContent = string.Format("合约代码：{0} 报单失败", _downOrderParam.InstrumentID);
                                AddStrategyLog(downContent, result.Error, true);
                                AddStrategyLog("异常停止，报单失败", "", true);
                                this.Dispose();
                            }
                        }), this._downOrderParam);

                    }
                    else if (_downConvertNumbers<_convertNumbers && _convertNumbers < _upConvertNumbers && !_isContinueMonitor)
                    {
                        // Reached only when the count is strictly between the thresholds; a count
                        // equal to either threshold matches no branch, so monitoring goes on.
                        AddStrategyLog("调仓结束,停止监控");
                        this.Dispose();
                    }

                }
                );
            }
            else
            {//检查成交
                // CheckTrade runs directly on the timer's thread, not through TaskHelper.Run.
                CheckTrade();
            }
        }


        /// <summary>
        /// 计算折合合约手数
        /// </summary>
        private bool CalculateConvertNumbers()
        {
            var stockFund = StockManager.GetStockFund();
            var stockValue = stockFund.StockValue;

            // A missing quote skips this tick after fetching a new snapshot; the next tick tries
            // again.
            if (_stockIndexData == null)
            {
                AddStrategyLog("获取现货指数行情失败");
                _stockIndexData = MarketManager.GetIndexData(_stockInfo.StockCode, _stockInfo.Market, false);
                return false;
            }
            if (_futureMarketData == null)
            {
                AddStrategyLog("获取期货行情失败");
                _futureMarketData = MarketManager.GetFuturesMarketData(_futureInfo.InstrumentID, _futureInfo.ExchangeID, false);
                return false;
            }

            // The index price is a divisor below, so zero stops the strategy instead of dividing
            // by it.
            if (_stockIndexData.LastIndex == Decimal.Zero)
            {
                AddStrategyLog(string.Format("异常停止，获取{0} 的最新价失败，无法计算", _stockInfo.StockCode), "", true);
                this.Dispose();
                return false;
            }
            //卖空盈亏
            var sellAmount = _sellNumbers*_futureInfo.VolumeMultiple*_stockIndexData.LastIndex;
            var amount = stockValue - sellAmount;
            // With StockValue 1,200,000, _sellNumbers 1, VolumeMultiple 300 and LastIndex 3000:
            // sellAmount is 900,000, amount is 300,000 and the count is 300,000 / 900,000, about
            // 0.33 before GetAmount, so a lower threshold of 0.5 picks the down order.
            _convertNumbers = Services.StockHelper.GetAmount(amount/ (_futureInfo.VolumeMultiple * _stockIndexData.LastIndex));

            //折合操作
            _upOrderParam.Price = Services.StockHelper.GetAmount(
                Math.Min(Math.Max(Services.StockHelper.GetStockPrice(_futureMarketData, _upOrderParam.PriceLevel) + DataConvert.ToDecimal(_upOrderParam.PriceFloat) / 100, _futureMarketData.NLowLimit), _futureMarketData.NHighLimit)
                );
            // Both prices are recomputed on every successful tick: the quote at PriceLevel plus
            // PriceFloat / 100, held within NLowLimit and NHighLimit; a 3000 quote with PriceFloat
            // 20 gives 3000.2, cut to a high limit of 3000.1.
            _downOrderParam.Price = Services.StockHelper.GetAmount(
                Math.Min(Math.Max(Services.StockHelper.GetStockPrice(_futureMarketData, _downOrderParam.PriceLevel) + DataConvert.ToDecimal(_downOrderParam.PriceFloat) / 100, _futureMarketData.NLowLimit), _futureMarketData.NHighLimit)
                );
            return true;
        }
        
        /// <summary>
        /// Runs once per timer tick while _isCheckTrade is set.
        /// </summary>
        private void CheckTrade()
        {
            // The counter is 0 on the first check and is raised at the end, so without a fill the
            // cancel happens on the eleventh check, about ten seconds after the order was
            // accepted.
            if (_checkTradeTimes >= 10 && _tradeInfo == null)
            {
                this.StopMonitor();
                var content = string.Format("合约代码：{0}，报单编号：{1} 未成交！开始撤单",_orderInfo.InstrumentID, _orderInfo.OrderSysID);
                AddStrategyLog(content, "", true);
                //开始撤单
                var result = FuturesManager.SyncCancelOrder(new CancelOrderParameter()
                {
                    InstrumentID = _orderInfo.InstrumentID,
                    ExchangeID = _orderInfo.ExchangeID,
                    OrderSysID = _orderInfo.OrderSysID,
                    ActionFlag = ActionFlag.Delete,
                    OrderRef = _orderInfo.OrderRef
                },10);
                if (result.IsSuccess)
                {
                    content = string.Format("合约代码：{0} ，报单编号：{1} 撤单成功", _orderInfo.InstrumentID,
                                              _orderInfo.OrderSysID);
                    AddStrategyLog(content);
                    // The first unfilled order gets one resubmit; if the resubmit is also
                    // cancelled unfilled, the flag is already false and the strategy stops.
                    if (_isSupplyOrder)
                    {
                        SupplyOrder();
                    }
                    else
                    {
                        AddStrategyLog("异常停止，尝试补单一次未成交，自动撤单并停止监控", "", true);
                        this.Dispose();
                    }
                }
                else
                {
                    content = string.Format("合约代码：{0} ，报单编号：{1} 撤单失败", _orderInfo.InstrumentID, _orderInfo.OrderSysID);
                    AddStrategyLog(content, result.Error, true);
                    AddStrategyLog("异常停止，撤单失败", "", true);
                    this.Dispose();
                }
            }
            // A fill sends the still-running timer back to the conversion step and restores the
            // resubmit allowance for the next order.
            if (_tradeInfo != null)
            {
                
                var content = string.Format("合约代码：{0}，报单编号：{1} 成交！成交编号：{2},成交数量{3}，成交价格{4}",
                                          _tradeInfo.InstrumentID, _tradeInfo.OrderSysID.Trim(), _tradeInfo.TradeID.Trim(),
                                          _tradeInfo.TradeQuantity, _tradeInfo.TradePrice);
                AddStrategyLog(content);
                AddStrategyLog("继续监控...");
                _isCheckTrade = false;
                _isSupplyOrder = true;
            }
            // Raised even after a fill; the next accepted order resets it.
            _checkTradeTimes++;
        }
        
        //尝试补单一次,数量和价格保持不变
        private void SupplyOrder()
        {
                // Cleared before sending, so a cancel of this resubmit takes the stop branch in
                // CheckTrade.
                _isSupplyOrder = false;
                // Open or close comes from the order's CombOffsetFlag text: only the exact value
                // "开仓" gives Open, any other text gives Close.
                var orderParam=new OrderParameter
                    {
                        InstrumentID = _orderInfo.InstrumentID,
                        OpenCloseFlag = _orderInfo.CombOffsetFlag == "开仓" ? OpenCloseFlag.Open : OpenCloseFlag.Close,
                        Direction = _orderInfo.Direction,
                        OrderRef = "_" + this._strategyNo,
                        Price = _orderInfo.OrderPrice,
                        Quantity = _orderInfo.OrderQuantity,
                        VolumeCondition = VolumeConditionType.CompleteVolume
                    };

            var content = string.Format("尝试补单，合约代码：{0}，报单方向：{1}，报单数量：{2}，报单价格：{3}，开始报单", 
                _orderInfo.InstrumentID, _orderInfo.DirectionText + _orderInfo.CombOffsetFlag,
                _orderInfo.OrderQuantity, _orderInfo.OrderPrice);
                AddStrategyLog(content, "");
                FuturesManager.OrderInsert(new DataCallback<OrderInfo>(result =>
                    {
                        if (result.IsSuccess)
                        {
                            if (String.IsNullOrEmpty(result.Result.OrderSysID))
                            {
                                AddStrategyLog("异常停止，补单失败", "", true);
                                this.Dispose();
                                return;
                            }
                            // The resubmitted order replaces the watched one, so TradeReturn now
                            // matches its fills instead.
                            _orderInfo = result.Result;
                            //报单成功，开始检查成交
                            content = string.Format("合约代码：{0} 补单成功，报单编号：{1}，开始检查成交", result.Result.InstrumentID,
                                                      result.Result.OrderSysID);
                            AddStrategyLog(content);
                            _isCheckTrade = true;//开始检查成交
                            _checkTradeTimes = 0;
                            this.StartMonitor();
                        }
                        else
                        {
                            content = string.Format("合约代码：{0} 补单失败", orderParam.InstrumentID);
                            AddStrategyLog(content, result.Error, true);
                            AddStrategyLog("异常停止，补单失败", "", true);
                            this.Dispose();
                        }
                    }), orderParam);
        }

        /// <summary>
        /// Stops the timer and market-data subscriptions and drops the trade-return subscription;
        /// the other event subscriptions made in the constructor are left as they are. Stop keeps
        /// the trade-return subscription, so a strategy started again still sees its fills.
        /// </summary>
        public void Dispose()
        {
            this.StopMonitor();
            this.UnSubscribeMarketData();
            // Only the trade-return handler is removed here; the quote handlers remain subscribed.
            Framework.ServiceProvider.GetEvent<TradeReturnEvent>().Unsubscribe(TradeReturn);
        }

        public void Stop()
        {
            // Leaves the trade-return subscription in place, so _sellNumbers keeps following fills
            // while stopped.
            AddStrategyLog("手动停止监控", "", false);
            this.StopMonitor();
            this.UnSubscribeMarketData();
        }

        /// <summary>
        /// Publishes one StockLog tagged with the strategy number and local time; callers pass a
        /// failed result's Error as info, stored in Remark, and mark failures with isError.
        /// </summary>
        private void AddStrategyLog(string content, string info = "", bool isError = false)
        {
            var log = new StockLog
            {
                StrategyNo = this._strategyNo,
                Content = content,
                IsError = isError,
                LogDate = DateTime.Now,
                Remark = info
            };
            Framework.ServiceProvider.GetEvent<StockLogEvent>().Publish(log);
        }

    }
}
