/*
 * Runs a two-leg futures spread strategy. A one-second monitor timer compares the
 * extension-minus-position price difference with a target condition. When the condition holds, it
 * sends the first leg's order, waits for that order to fill, then sends the second leg. Market
 * data, order returns and trade returns arrive as UI-thread events and update the fields that the
 * one-second fill check reads. An order not filled within about ten seconds is cancelled and
 * reissued once for the remaining lots; a second timeout, a failed cancel or a rejected insert
 * disposes the strategy. Completed rounds add to _dealVolume until it equals _goalVolume, and
 * every step is published as a StockLog event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Quant.CTPTradeAdapter.Model;
using Quant.Services;
using Quant.Framework;
using Quant.CTPTradeAdapter;
using Quant.Common.Models;
using Quant.Common.Events;
using Quant.CTPTradeAdapter.Events;
using Microsoft.Practices.Prism.Events;

namespace Quant.Futures
{
	/// <summary>
	/// 组合套利类
	/// </summary>
	public class FuturesCombinationTrade : IDisposable
	{
		private Timer _checkTradeTimer;
		private Timer _monitorTimer;
		/// <summary>
		/// Number of fill checks since the current order was inserted; once it passes 10, the order
		/// is cancelled.
		/// </summary>
		private int _count;
		/// <summary>
		/// Set once an order has been accepted; from then on TradeReturn keeps every trade return
		/// it receives.
		/// </summary>
		private bool _isCollectingTrades;
		/// <summary>
		/// Successful cancels in the current leg; a second one ends the strategy. Reset to 0 when a
		/// leg fills.
		/// </summary>
		private int _cancelCount;
		/// <summary>
		/// Total lots targeted; rounds continue while _dealVolume is below this value.
		/// </summary>
		private int _goalVolume = 1;
		/// <summary>
		/// Lots per round, and the divisor for round numbers in logs, e.g. _dealVolume 4 with
		/// _eachVolume 2 logs round 3.
		/// </summary>
		private int _eachVolume = 1;
		private int _strategyNo;
		/// <summary>
		/// 0 sends the position leg first, 1 sends the extension leg first.
		/// </summary>
		private int _orderSort = 0;
		/// <summary>
		/// 0 while the first leg's order is working, 1 for the second; CheckTrade branches on it.
		/// </summary>
		private int _leg = 0;
		/// <summary>
		/// Lots completed on both legs so far.
		/// </summary>
		private int _dealVolume = 0;
		/// <summary>
		/// Lots already filled on a cancelled order of the current leg; the reissued order's
		/// quantity is reduced by this amount.
		/// </summary>
		private int _tradedVolume = 0;
		private OrderParameter _positionOrderPara;
		private OrderParameter _extensionOrderPara;
		private StockInfoItem _position;
		private StockInfoItem _extension;
		private string _openPriceType;
		private string _closePriceType;
		private string _condition;
		private decimal _conditionDiffPrice;
		/// <summary>
		/// The order accepted by the insert call; its IDs are used to match returns and to cancel.
		/// </summary>
		private OrderInfo _order;
		/// <summary>
		/// Latest order return whose OrderLocalID matches _order; its OrderQuantity is the fill
		/// target that CheckTrade checks against.
		/// </summary>
		private OrderInfo _returnOrder;
		private MarketRealData _extensionMarketData;
		private MarketRealData _positionMarketData;
		private List<TradeInfo> _tradeOrders;

		public MarketRealData ExtensionMarketData
		{
			get
			{
				return _extensionMarketData;
			}
			set
			{
				this._extensionMarketData = value;
			}
		}

		public MarketRealData PositionMarketData
		{
			get
			{
				return _positionMarketData;
			}
			set
			{
				this._positionMarketData = value;
			}
		}

		/// <summary>
		/// Extension price at _openPriceType minus position price at _closePriceType, e.g. 3510 −
		/// 3500 = 10. Both type strings are parsed as integers on every read.
		/// </summary>
		public decimal DiffPrice
		{
			get
			{
				return StockHelper.GetStockPrice(this.ExtensionMarketData, Convert.ToInt32(this._openPriceType))
				- StockHelper.GetStockPrice(this.PositionMarketData, Convert.ToInt32(this._closePriceType));
			}
		}

		public List<TradeInfo> TradeOrders
		{
			get
			{
				return _tradeOrders;
			}
			set
			{
				this._tradeOrders = value;
			}
		}

		/// <summary>
		/// Resolves both instruments and takes their current market data, then subscribes to
		/// market, trade and order events and to quotes for both codes. Both order parameters are
		/// read for InstrumentID before any null check, so neither may be null. No order is sent
		/// until StartCombinationOrder.
		/// </summary>
		public FuturesCombinationTrade(
			OrderParameter positionOrderPara, OrderParameter extensionOrderPara,
			string openPriceType, string closePriceType,
			string condition, decimal conditionDiffPrice,
			int goalVolume, int eachVolume,
			int strategyNo, int orderSort = 0)
		{
			this._positionOrderPara = positionOrderPara;
			this._extensionOrderPara = extensionOrderPara;
			this._position = StockDictionary.GetStockItem(positionOrderPara.InstrumentID);
			this._extension = StockDictionary.GetStockItem(extensionOrderPara.InstrumentID);
			this._openPriceType = openPriceType;
			this._closePriceType = closePriceType;
			this._goalVolume = goalVolume;
			this._eachVolume = eachVolume;
			this._conditionDiffPrice = conditionDiffPrice;
			this._condition = condition;
			this._orderSort = orderSort;
			this._strategyNo = strategyNo;

			this.PositionMarketData = MarketManager.GetMarketData(_position, false);
			this.ExtensionMarketData = MarketManager.GetMarketData(_extension, false);
			// The filter passes only updates whose code matches one of the two legs.
			ServiceProvider.GetEvent<MarketDataChangedEvent>().Subscribe(
				MarketDataChanged,
				ThreadOption.UIThread,
				false,
				p => (positionOrderPara != null && p.StockCode == positionOrderPara.InstrumentID)
				|| (extensionOrderPara != null && p.StockCode == extensionOrderPara.InstrumentID));

			ServiceProvider.GetEvent<TradeReturnEvent>().Subscribe(TradeReturn, ThreadOption.UIThread);
			ServiceProvider.GetEvent<OrderReturnEvent>().Subscribe(OrderReturn, ThreadOption.UIThread);

			//订阅行情
			GlobalCache.MdApi.SubscribeByCode(_extension.Market, extensionOrderPara.InstrumentID, 0, 1, false);
			GlobalCache.MdApi.SubscribeByCode(_position.Market, positionOrderPara.InstrumentID, 0, 1, false);
		}

		/// <summary>
		/// If both parameters name the same code, one update refreshes both legs.
		/// </summary>
		private void MarketDataChanged(MarketRealData marketdata)
		{
			if (this._positionOrderPara != null && this._positionOrderPara.InstrumentID == marketdata.StockCode)
			{
				this.PositionMarketData = marketdata;
			}
			if (this._extensionOrderPara != null && this._extensionOrderPara.InstrumentID == marketdata.StockCode)
			{
				this.ExtensionMarketData = marketdata;
			}
		}

		/// <summary>
		/// Keeps trades for every order; CheckTrade filters them by OrderSysID. Appending to a new
		/// list and swapping the reference means a list already being enumerated by a timer check
		/// is never changed underneath it.
		/// </summary>
		private void TradeReturn(TradeInfo obj)
		{
			if (this._isCollectingTrades)
			{
				if (this.TradeOrders == null)
				{
					this.TradeOrders = new List<TradeInfo>();
				}
				this.TradeOrders = new List<TradeInfo>(this.TradeOrders) { obj };
			}
		}

		/// <summary>
		/// Only returns for the current order are kept; a return that arrives while _order is null
		/// is ignored.
		/// </summary>
		private void OrderReturn(OrderInfo obj)
		{
			if (this._order != null && obj.OrderLocalID == this._order.OrderLocalID)
			{
				this._returnOrder = obj;
			}
		}

		/// <summary>
		/// Only starts the monitor; orders are sent from ExecuteMonitor once the price condition
		/// holds.
		/// </summary>
		public void StartCombinationOrder()
		{
			AddStrategyLog("开始监控...");
			this.StartMonitorTimer();
		}

		public void StopCombinationOrder()
		{
			this.AddStrategyLog("手动停止监控");
			this.Dispose();
		}

		/// <summary>
		/// Clears the per-order state and picks the leg to send first according to _orderSort.
		/// </summary>
		private void FirstOrderInsert()
		{
			this._count = 0;
			this._order = null;
			this._returnOrder = null;
			this.TradeOrders = null;
			this._leg = 0;
			OrderParameter orderPara = new OrderParameter();
			if (this._orderSort == 0)
			{
				orderPara = this._positionOrderPara;
			}
			else if (this._orderSort == 1)
			{
				orderPara = this._extensionOrderPara;
			}
			// The round size is the smaller of _eachVolume and the remaining goal, minus lots
			// already filled on a cancelled attempt. For example, goal 5, dealt 4 and each 2 gives
			// 1; goal 5, dealt 0, each 2 and 1 already traded gives 2 − 1 = 1.
			if ((this._goalVolume - this._dealVolume) < this._eachVolume)
			{
				orderPara.Quantity = this._goalVolume - this._dealVolume;
			}
			else
			{
				orderPara.Quantity = this._eachVolume;
			}
			orderPara.Quantity -= this._tradedVolume;
			orderPara.VolumeCondition = VolumeConditionType.CV;
			// Tags the order with "_" and the strategy number, e.g. "_7".
			orderPara.OrderRef = "_" + this._strategyNo.ToString();
			string direction = ConverterHelper.GetInsertOrderDirection(orderPara.Direction, orderPara.OpenCloseFlag);
			string content = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单方向：{3}，报单数量：{4}，报单价格：{5}，开始报单",
				this._dealVolume / this._eachVolume + 1, this._leg + 1, orderPara.InstrumentID, direction, orderPara.Quantity, orderPara.Price);
			this.AddStrategyLog(content);
			// The callback runs when the insert completes. On acceptance it stores the order and
			// starts the fill check; an accepted order without an OrderSysID, or a failed insert,
			// ends the strategy.
			FuturesManager.OrderInsert((result) =>
			{
				if (result.IsSuccess)
				{
					if (result.Result != null)
					{
						if (string.IsNullOrEmpty(result.Result.OrderSysID))
						{
							this.AddStrategyLog("异常停止，报单无效", "", true);
							this.Dispose();
							return;
						}
						this._order = result.Result;
						string placedContent = string.Format("合约代码：{0} 报单成功，报单编号：{1}，开始检查成交", result.Result.InstrumentID, result.Result.OrderSysID);
						this.AddStrategyLog(placedContent);
						this._isCollectingTrades = true;
						this.StartTimer();
					}
				}
				else
				{
					Console.Write(result.Error);
					string failedContent = string.Format("第{0}轮第{1}腿，合约代码：{2} 报单失败", this._dealVolume / this._eachVolume + 1, this._leg + 1, orderPara.InstrumentID);
					this.AddStrategyLog(failedContent, result.Error, true);
					this.AddStrategyLog("异常停止", "", true);
					this.Dispose();
				}
			}, orderPara);
		}

		/// <summary>
		/// Mirrors FirstOrderInsert for the other leg with _leg set to 1. _tradedVolume has been
		/// reset to 0 when the first leg filled, so the order starts with the full round size.
		/// </summary>
		private void SecondOrderInsert()
		{
			this._count = 0;
			this._order = null;
			this._returnOrder = null;
			this.TradeOrders = null;
			this._leg = 1;
			OrderParameter orderPara = new OrderParameter();
			if (this._orderSort == 0)
			{
				orderPara = this._extensionOrderPara;
			}
			else if (this._orderSort == 1)
			{
				orderPara = this._positionOrderPara;
			}
			if ((this._goalVolume - this._dealVolume) < this._eachVolume)
			{
				orderPara.Quantity = this._goalVolume - this._dealVolume;
			}
			else
			{
				orderPara.Quantity = this._eachVolume;
			}
			orderPara.Quantity -= this._tradedVolume;
			orderPara.VolumeCondition = VolumeConditionType.CV;
			orderPara.OrderRef = "_" + this._strategyNo.ToString();
			string direction = ConverterHelper.GetInsertOrderDirection(orderPara.Direction, orderPara.OpenCloseFlag);
			string content = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单方向：{3}，报单数量：{4}，报单价格：{5}，开始报单",
				this._dealVolume / this._eachVolume + 1, this._leg + 1, orderPara.InstrumentID, direction, orderPara.Quantity, orderPara.Price);
			this.AddStrategyLog(content);
			FuturesManager.OrderInsert(result =>
			{
				if (result.IsSuccess)
				{
					if (string.IsNullOrEmpty(result.Result.OrderSysID))
					{
						this.AddStrategyLog("异常停止，报单无效", "", true);
						this.Dispose();
						return;
					}
					this._order = result.Result;
					string placedContent = string.Format("合约代码：{0} 报单成功，报单编号：{1}，开始检查成交", result.Result.InstrumentID, result.Result.OrderSysID);
					this.AddStrategyLog(placedContent);
					this._isCollectingTrades = true;
					this.StartTimer();
				}
				else
				{
					Console.WriteLine(result.Error);
					string failedContent = string.Format("第{0}轮第{1}腿，合约代码：{2} 报单失败", this._dealVolume / this._eachVolume + 1, this._leg + 1, orderPara.InstrumentID);
					this.AddStrategyLog(failedContent, result.Error, true);
					this.AddStrategyLog("异常停止", "", true);
					this.Dispose();
				}
			}, orderPara);
		}

		/// <summary>
		/// Replaces any running fill-check timer and runs the first check at once on the calling
		/// thread; later checks run on timer threads every second.
		/// </summary>
		private void StartTimer()
		{
			this.StopTimer();
			this._checkTradeTimer = new Timer();
			this._checkTradeTimer.Interval = 1000.0;
			this._checkTradeTimer.Elapsed += new ElapsedEventHandler(this.CheckTrade);
			this._checkTradeTimer.Start();
			this.CheckTrade(this, EventArgs.Empty);
		}
		//计时检查报单成交情况
		private void CheckTrade(object sender, EventArgs e)
		{
			Console.WriteLine(this._count.ToString());
			this._count++;
			// The order counts as filled when trades carrying its OrderSysID add up to at least
			// the returned quantity, e.g. trades of 1 and 2 lots meet a quantity of 3.
			if (this._returnOrder != null && this.TradeOrders != null
				&& this.TradeOrders.Where(c => c.OrderSysID == this._returnOrder.OrderSysID).Sum(c => c.TradeQuantity) >= this._returnOrder.OrderQuantity)
			{
				this.StopTimer();
				// First leg filled: clear the retry state and send the second leg.
				if (this._leg == 0)
				{
					string content = string.Format("第{0}轮第{1}腿，合约代码：{2} 成交{3}手", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._returnOrder.InstrumentID, this._returnOrder.OrderQuantity);
					this.AddStrategyLog(content);
					this._cancelCount = 0;
					this._tradedVolume = 0;
					this.SecondOrderInsert();
				}
				else if (this._leg == 1)
				{
					string content = string.Format("第{0}轮第{1}腿，合约代码：{2} 成交{3}手", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._returnOrder.InstrumentID, this._returnOrder.OrderQuantity);
					this.AddStrategyLog(content);
					// Adds the final order's quantity plus lots filled on a cancelled attempt,
					// e.g. 1 + 1 = 2 for a round size of 2, then goes back to monitoring for the
					// next round.
					this._dealVolume += this._order.OrderQuantity + this._tradedVolume;
					string roundContent = string.Format("第{0}轮下单成功", this._dealVolume / this._eachVolume);
					this.AddStrategyLog(roundContent);
					this._cancelCount = 0;
					this._tradedVolume = 0;
					this.StartMonitorTimer();
				}
			}
			else if (this._count > 10)
			{
				// Reached on the eleventh check, about ten seconds after the insert, because the
				// first check runs immediately. The cancel waits synchronously with a timeout of
				// 10.
				this.StopTimer();
				string cancelContent = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单编号：{3} 未成交！开始撤单", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._order.InstrumentID, this._order.OrderSysID);
				this.AddStrategyLog(cancelContent, "", true);
				DataResult cancelResult = FuturesManager.SyncCancelOrder(new CancelOrderParameter
				{
					InstrumentID = this._order.InstrumentID,
					ExchangeID = this._order.ExchangeID,
					OrderSysID = this._order.OrderSysID,
					ActionFlag = ActionFlag.Delete,
					OrderRef = this._order.OrderRef
				}, 10);
				if (cancelResult.IsSuccess)
				{
					// A second successful cancel in the same leg stops the strategy instead of
					// reissuing again.
					if (this._cancelCount > 0)
					{
						string retryFailedContent = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单编号：{3} 补单失败！已撤单", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._order.InstrumentID, this._order.OrderSysID);
						this.AddStrategyLog(retryFailedContent, "", true);
						this.AddStrategyLog("异常停止", "", true);
						this.Dispose();
						return;
					}
					this._cancelCount++;
					if (this.TradeOrders != null)
					{
						// Lots filled before the cancel are added here, so the reissued order asks
						// only for the remainder.
						this._tradedVolume += this.TradeOrders.Where(c => c.OrderSysID == this._order.OrderSysID).Sum(c => c.TradeQuantity);
					}
					string cancelledContent = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单编号：{3} 撤单成功，进行补单", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._order.InstrumentID, this._order.OrderSysID);
					this.AddStrategyLog(cancelledContent);
					if (this._leg == 0)
					{
						this.FirstOrderInsert();
					}
					else if (this._leg == 1)
					{
						this.SecondOrderInsert();
					}
				}
				else
				{
					string cancelFailedContent = string.Format("第{0}轮第{1}腿，合约代码：{2}，报单编号：{3} 撤单失败", this._dealVolume / this._eachVolume + 1, this._leg + 1, this._order.InstrumentID, this._order.OrderSysID);
					this.AddStrategyLog(cancelFailedContent, cancelResult.Error, true);
					this.AddStrategyLog("异常停止", "", true);
					this.Dispose();
				}
			}
		}

		private void StopTimer()
		{
			if (this._checkTradeTimer != null)
			{
				this._checkTradeTimer.Stop();
				this._checkTradeTimer = null;
			}
		}

		/// <summary>
		/// Follows the same pattern as StartTimer: replaces the monitor timer and evaluates the
		/// condition once straight away.
		/// </summary>
		private void StartMonitorTimer()
		{
			this.StopMonitorTimer();
			this._monitorTimer = new Timer();
			this._monitorTimer.Interval = 1000.0;
			this._monitorTimer.Elapsed += new ElapsedEventHandler(this.ExecuteMonitor);
			this._monitorTimer.Start();
			this.ExecuteMonitor(this, EventArgs.Empty);
		}

		private void ExecuteMonitor(object sender, EventArgs e)
		{
			// Once the goal is met the strategy disposes itself; the order branch below cannot run
			// because _dealVolume is no longer below the goal.
			if (this._dealVolume == this._goalVolume)
			{
				this.AddStrategyLog("目标达成，停止监控");
				this.Dispose();
			}
			// Both values are rounded to two decimals before PriceDiff applies _condition, so
			// 10.004 and 10.00 compare as equal.
			if (this._dealVolume < this._goalVolume && this.PositionMarketData != null && this.ExtensionMarketData != null
				&& StockHelper.PriceDiff(decimal.Round(this.DiffPrice, 2), decimal.Round(this._conditionDiffPrice, 2), this._condition))
			{
				// Only the tick that takes the timer goes on to send orders; an overlapping tick
				// returns here.
				if (!this.StopMonitorTimer())
				{
					return;
				}
				string strategyLog = string.Format("开始第{0}轮下单", this._dealVolume / this._eachVolume + 1);
				this.AddStrategyLog(strategyLog);
				// Each leg's price is its quote at PriceLevel plus PriceFloat hundredths, e.g. a
				// quote of 3500 with PriceFloat 2 gives 3500.02.
				this._positionOrderPara.Price = StockHelper.GetStockPrice(this.PositionMarketData, this._positionOrderPara.PriceLevel)
					+ Convert.ToDecimal(this._positionOrderPara.PriceFloat * 0.01);
				this._extensionOrderPara.Price = StockHelper.GetStockPrice(this.ExtensionMarketData, this._extensionOrderPara.PriceLevel)
					+ Convert.ToDecimal(this._extensionOrderPara.PriceFloat * 0.01);
				this.FirstOrderInsert();
			}
		}

		/// <summary>
		/// Takes the monitor timer atomically and stops it; false when another tick took it first.
		/// </summary>
		private bool StopMonitorTimer()
		{
			Timer timer = System.Threading.Interlocked.Exchange(ref this._monitorTimer, null);
			if (timer == null)
			{
				return false;
			}
			timer.Stop();
			return true;
		}

		/// <summary>
		/// Stops both timers and unsubscribes the quotes for both codes, then logs _dealVolume as
		/// the number of groups completed.
		/// </summary>
		public void Dispose()
		{
			this.StopMonitorTimer();
			this.StopTimer();
			GlobalCache.MdApi.UnsubscribeByCode(StockDictionary.GetStockItem(this._positionOrderPara.InstrumentID).Market, _positionOrderPara.InstrumentID, 1, false);
			GlobalCache.MdApi.UnsubscribeByCode(StockDictionary.GetStockItem(this._extensionOrderPara.InstrumentID).Market, _extensionOrderPara.InstrumentID, 1, false);
			this.AddStrategyLog(string.Format("监控期间成交{0}组", this._dealVolume));
		}

		/// <summary>
		/// Publishes a StockLog stamped with local time and the strategy number; info goes into
		/// Remark.
		/// </summary>
		private void AddStrategyLog(string content, string info = "", bool isError = false)
		{
			StockLog log = new StockLog();
			log.StrategyNo = _strategyNo;
			log.Content = content;
			log.IsError = isError;
			log.LogDate = DateTime.Now;
			log.Remark = info;
			ServiceProvider.GetEvent<StockLogEvent>().Publish(log);
		}
	}
}
