/*
 * Runs one tab of a financing trade flow. It builds an order model with four execution units,
 * checks the target amount against current prices and available margin, starts and stops the flow
 * through the strategy services, and shows the flow's progress and records. RefreshOrder copies a
 * running flow into the model on load, and RefreshList updates its status every five seconds while
 * the view is visible. Fills arrive on a background event, are applied to cached orders on the
 * dispatcher, and can restore a paused flow whose supplementary order has completed.
 * Supplementary-order progress lives in _supplyOrders, which is loaded once from stored settings,
 * saved every ten seconds when it has changed, and saved again when the tab closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Common.Utils;
using Quant.Common.ViewModels;
using Quant.Core;
using Quant.Core.Utils;
using Quant.Framework;
using Quant.Framework.ViewModels;
using Quant.Modules.Common;
using Quant.Services;
using Quant.Strategies.FinanceTrade.Views;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.Prism.Events;
using System.Threading;

namespace Quant.Strategies.FinanceTrade.ViewModels
{
	public class StrategyViewModel : TabViewModel
	{
		#region 属性字段

		/// <summary>
		/// The model the view binds to. AddFinanceTradeOrder resets its fields and units in place,
		/// RefreshOrder and RefreshList copy server state into it, and Estimate fills its unit
		/// amounts.
		/// </summary>
		private FixedFinanceOrder _financeTradeOrder = new FixedFinanceOrder();
		public FixedFinanceOrder FinanceTradeOrder
		{
			get
			{
				return _financeTradeOrder;
			}
			set
			{
				_financeTradeOrder = value;
				RaisePropertyChanged("FinanceTradeOrder");
			}
		}

		/// <summary>
		/// RecordSource is replaced as a whole by BindRecord, and AddRecord inserts into whichever
		/// collection is current.
		/// </summary>
		private ObservableCollection<FixedFinanceRecord> _recordSource;
		public ObservableCollection<FixedFinanceRecord> RecordSource
		{
			get
			{
				return _recordSource;
			}
			set
			{
				_recordSource = value;
				RaisePropertyChanged("RecordSource");
			}
		}

		/// <summary>
		/// Cleared while Estimate or Stop runs on a background task and set back when they finish,
		/// so the order controls can't be used twice at once.
		/// </summary>
		private bool _isOrderEnabled = true;
		public bool IsOrderEnabled
		{
			get
			{
				return _isOrderEnabled;
			}
			set
			{
				_isOrderEnabled = value;
				RaisePropertyChanged("IsOrderEnabled");
			}
		}

		/// <summary>
		/// The display copy of the margin, converted by GetTenThousandAmount. _availableMargin
		/// keeps the raw amount that Estimate calculates with.
		/// </summary>
		private decimal _customerMargin;
		public decimal CustomerMargin
		{
			get
			{
				return _customerMargin;
			}
			set
			{
				_customerMargin = value;
				RaisePropertyChanged("CustomerMargin");
			}
		}

		#endregion

		#region 命令

		/// <summary>
		/// 评估
		/// </summary>
		public RelayCommand EstimateCommand
		{
			get;
			set;
		}

		/// <summary>
		/// 开始
		/// </summary>
		public RelayCommand StartCommand
		{
			get;
			set;
		}

		/// <summary>
		/// 终止
		/// </summary>
		public RelayCommand StopCommand
		{
			get;
			set;
		}

		/// <summary>
		/// 补单
		/// </summary>
		public RelayCommand<FixedFinanceOrder> SupplyCommand
		{
			get;
			set;
		}

		/// <summary>
		/// 刷新流程
		/// </summary>
		public RelayCommand RefreshOrderCommand
		{
			get;
			set;
		}

		#endregion

		#region 字段

		/// <summary>
		/// Copied from TabModel once in the constructor. It filters events, records and orders to
		/// this tab's strategy.
		/// </summary>
		private int _strategyNo;

		/// <summary>
		/// Runs only while the view is visible. OnIsVisibleChanged creates and drops it.
		/// </summary>
		private DispatcherTimer _timer;

		private const int TIMER_INTERVAL = 5; //秒

		/// <summary>
		/// The current account, taken from TabModel.Accounts. Its FundID and CreditFlag go with
		/// every service call below.
		/// </summary>
		private AccountInfo _account;

		/// <summary>
		/// The raw available margin read in BindData. Estimate caps the target amount with half of
		/// this value.
		/// </summary>
		private decimal _availableMargin;

		#endregion

		#region 构造函数

		public StrategyViewModel(StrategyView view)
		{
			_account = AccountManager.GetCurrentAccount(TabModel.Accounts);
			_strategyNo = TabModel.StrategyNo;

			//命令
			EstimateCommand = new RelayCommand(Estimate);
			// Start and Stop run their checks on the calling thread. Estimate and the refresh
			// calls move their work onto background tasks.
			StartCommand = new RelayCommand(Start);
			StopCommand = new RelayCommand(Stop);
			SupplyCommand = new RelayCommand<FixedFinanceOrder>(SupplyOrder);
			RefreshOrderCommand = new RelayCommand(RefreshList);

			//注册事件
			ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Subscribe(UpdateDeal, ThreadOption.BackgroundThread, true);
			// The third argument keeps strong references to these handlers, so TabClosed must
			// unsubscribe them. Deals are filtered inside UpdateDeal, records here by strategy
			// number, and a tab-closed name matches when it is this tab's name or empty.
			ServiceProvider.GetEvent<FixedFinanceRecordAddedEvent>().Subscribe(AddRecord, ThreadOption.BackgroundThread, true, p => p.StrategyNo == _strategyNo);
			ServiceProvider.GetEvent<StrategyTabClosedEvent>().Subscribe(TabClosed, ThreadOption.PublisherThread, true, item => item == "" || item == TabModel.Name);
			// Visibility starts and stops the five-second refresh timer. BindData then loads
			// margin, the model, any running flow and the stored supplementary orders.
			view.IsVisibleChanged += OnIsVisibleChanged;

			//绑定数据
			BindData();
		}

		#endregion

		#region 事件监听

		/// <summary>
		/// Unsubscribing all three events releases the view model from the event aggregator. The
		/// final SaveSupplyList writes any change made since the last ten-second tick before the
		/// save timer stops.
		/// </summary>
		private void TabClosed(string tabName)
		{
			ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Unsubscribe(UpdateDeal);
			ServiceProvider.GetEvent<FixedFinanceRecordAddedEvent>().Unsubscribe(AddRecord);
			ServiceProvider.GetEvent<StrategyTabClosedEvent>().Unsubscribe(TabClosed);
			SaveSupplyList();
			StopSaveTimer();
		}

		#endregion

		#region 个性化设置

		private DispatcherTimer _saveTimer;

		/// <summary>
		/// Shared by RefreshOrder and RefreshList, which both pass it by reference to
		/// TaskHelper.Run.
		/// </summary>
		private CancellationTokenSource _orderCts;

		/// <summary>
		/// StopSaveTimer runs first, so a repeated call leaves only one timer that saves every ten
		/// seconds.
		/// </summary>
		private void StartSaveTimer()
		{
			StopSaveTimer();

			_saveTimer = new DispatcherTimer();
			_saveTimer.Interval = TimeSpan.FromSeconds(10);
			_saveTimer.Tick += (obj, args) => { SaveSupplyList(); };
			_saveTimer.Start();
		}

		private void StopSaveTimer()
		{
			if (_saveTimer != null)
			{
				_saveTimer.Stop();
			}
			_saveTimer = null;
		}

		/// <summary>
		/// One entry per flow ID with supplementary orders placed today. Total is the share count
		/// to supply, Match is the count already counted as filled, and Order and Amount are the
		/// values passed when the flow is restored.
		/// </summary>
		private List<FixedFinanceSupplyOrder> _supplyOrders = new List<FixedFinanceSupplyOrder>();

		/// <summary>
		/// Set by every add, remove or fill update of _supplyOrders. SaveSupplyList writes nothing
		/// unless it is set.
		/// </summary>
		private bool _isSupplyOrdersChanged = false;

		private string _settingKey = "FinanceTradeSupplyOrder";

		/// <summary>
		/// Stays false until LoadSupplyList's task finishes. Until then SaveSupplyList does
		/// nothing, so an empty in-memory list can't replace the stored one before it is read.
		/// </summary>
		private bool _isSettingLoaded = false;

		/// <summary>
		/// The stored value is a hex string that decodes with the system default encoding to a JSON
		/// list. Entries whose Date is not today, in yyyy-MM-dd form, are dropped on load.
		/// </summary>
		private void LoadSupplyList()
		{
			try
			{
				TaskHelper.Run(() =>
				{
					//加载个性化设置
					AccountManager.GetCustomSettings("");
					// GetCustomSettings is called before this cache read. A missing or empty value
					// leaves _supplyOrders as it was, and loading is still marked done.
					object value = GlobalCache.Cache.Get(_settingKey);
					if (value != null)
					{
						var str = value.ToString();
						if (!string.IsNullOrEmpty(str))
						{
							str = HexStringUtils.HexToString(str, System.Text.Encoding.Default);
							var orders = Serializer.ParseJson<List<FixedFinanceSupplyOrder>>(str);
							if (orders != null)
							{
								var date = StockHelper.Now.ToString("yyyy-MM-dd");
								//只读取当天的数据
								_supplyOrders = orders.Where(p => p.Date == date).ToList();
							}
						}
					}
					_isSettingLoaded = true;
				});
			}
			catch(Exception ex)
			{
				LogHelper.Error("读取个性化设置异常", ex);
			}
		}

		private void SaveSupplyList()
		{
			// A save happens only after loading has finished and something has changed since the
			// last save.
			if (!_isSettingLoaded || !_isSupplyOrdersChanged)
			{
				return;
			}
			// Only today's entries are kept. When the list is empty, the stored setting is
			// deleted instead of saved as an empty list. The list is copied here, on the thread
			// that changes it, and the flag is cleared before the save, so a change made while
			// saving is saved on the next tick. A failed save is not retried until the next change.
			var orders = _supplyOrders.Where(p => p.Date == StockHelper.Now.ToString("yyyy-MM-dd")).ToList();
			_isSupplyOrdersChanged = false;
			//保存个性化设置
			TaskHelper.Run(() =>
			{
				try
				{
					var str = string.Empty;
					if (orders.Count > 0)
					{
						str = Serializer.ToJson(orders);
						str = HexStringUtils.StringToHex(str, System.Text.Encoding.Default);
						StockApi.SaveCustomSetting(_account.FundID, _settingKey, str);
					}
					else
					{
						GlobalCache.Cache.Remove(_settingKey);
						StockApi.DeleteCustomSetting(_account.FundID, _settingKey);
					}
				}
				catch (Exception ex)
				{
					LogHelper.Error("保存个性化设置异常", ex);
				}
			});
		}

		#endregion

		#region 数据绑定

		/// <summary>
		/// 绑定数据
		/// </summary>
		private void BindData()
		{
			//取保证金
			var secuID = AccountManager.GetSecuID("1", _account.FundID);
			// The margin is queried with fixed arguments and then shown in ten-thousand units
			// through CustomerMargin.
			_availableMargin = StockManager.GetAvailableMargin("0", secuID, "1", "600000", _account.FundID);
			CustomerMargin = StockHelper.GetTenThousandAmount(_availableMargin);

			//新建Model
			AddFinanceTradeOrder();
			//绑定数据
			RefreshOrder();
			// AddFinanceTradeOrder has to come before RefreshOrder, because RefreshOrder copies a
			// running flow into the units and stock lists that it creates.
			LoadSupplyList();
			StartSaveTimer();
		}

		/// <summary>
		/// 绑定执行流水
		/// </summary>
		private void BindRecord()
		{
			// Queries the records on a background task. An empty result still gives an empty
			// collection, so later AddRecord inserts have a list to go into.
			TaskHelper.Run(() =>
			{
				var records = StrategyManager.GetFinanceTradeRecords(_account.FundID, _strategyNo, 0, 0, 0);
				if (records.Count() > 0)
				{
					RecordSource = new ObservableCollection<FixedFinanceRecord>(records);
				}
				else
				{
					RecordSource = new ObservableCollection<FixedFinanceRecord>();
				}
			});
		}

		/// <summary>
		/// 刷新流程
		/// </summary>
		private void RefreshOrder()
		{
			// Only the first flow returned is used, and only while it has not ended. An ended flow
			// leaves the fresh model from AddFinanceTradeOrder in place. The record list is
			// rebound in either case.
			TaskHelper.Run(() =>
			{
				var order = StrategyManager.GetFinanceTradeOrder(_account.FundID, _strategyNo).FirstOrDefault();
				if (order != null)
				{
					//缓存中有流程
					if (!order.IsEnd)
					{
						FinanceTradeOrder.ID = order.ID;
						FinanceTradeOrder.Amount = order.Amount;
						FinanceTradeOrder.Status = order.Status;
						FinanceTradeOrder.StatusText = order.StatusText;
						// Progress is floored for display, so 42.7 is shown as 42.
						FinanceTradeOrder.Progress = Math.Floor(order.Progress);
						FinanceTradeOrder.TradeNoList = order.TradeNoList;
						if (order.UnitA != null && order.UnitA.SelectedStock != null)
						{
							FinanceTradeOrder.UnitA.TradeNo = order.UnitA.TradeNo;
							FinanceTradeOrder.UnitA.Amount = order.UnitA.Amount;
							FinanceTradeOrder.UnitA.SelectedStock = order.UnitA.SelectedStock;
							// The list value uses the Market.StockCode form, the same form as the
							// codes passed in through TabModel.Arguments, such as SH.510900.
							FinanceTradeOrder.UnitA.StockSource.SelectedValue = string.Format("{0}.{1}", order.UnitA.SelectedStock.Market, order.UnitA.SelectedStock.StockCode);
							if (order.UnitA.TradeTypeSource != null)
							{
								FinanceTradeOrder.UnitA.TradeTypeSource.SelectedValue = order.UnitA.TradeTypeSource.SelectedValue;
							}
						}
						if (order.UnitBBuy != null && order.UnitBBuy.SelectedStock != null)
						{
							FinanceTradeOrder.UnitBBuy.TradeNo = order.UnitBBuy.TradeNo;
							FinanceTradeOrder.UnitBBuy.Amount = order.UnitBBuy.Amount;
							FinanceTradeOrder.UnitBBuy.SelectedStock = order.UnitBBuy.SelectedStock;
							FinanceTradeOrder.UnitBBuy.StockSource.SelectedValue = string.Format("{0}.{1}", order.UnitBBuy.SelectedStock.Market, order.UnitBBuy.SelectedStock.StockCode);
							if (order.UnitBBuy.TradeTypeSource != null)
							{
								FinanceTradeOrder.UnitBBuy.TradeTypeSource.SelectedValue = order.UnitBBuy.TradeTypeSource.SelectedValue;
							}
							// The sell unit takes only the trade number. It gets the buy unit's
							// stock when it has none, because AddFinanceTradeOrder creates it
							// without a stock list.
							if (order.UnitBSell != null)
							{
								FinanceTradeOrder.UnitBSell.TradeNo = order.UnitBSell.TradeNo;
								if (FinanceTradeOrder.UnitBSell.SelectedStock == null)
								{
									FinanceTradeOrder.UnitBSell.SelectedStock = FinanceTradeOrder.UnitBBuy.SelectedStock;
								}
							}
						}
						if (order.UnitC != null && order.UnitC.SelectedStock != null)
						{
							FinanceTradeOrder.UnitC.TradeNo = order.UnitC.TradeNo;
							FinanceTradeOrder.UnitC.Amount = order.UnitC.Amount;
							// UnitC has no stock list of its own, so only its SelectedStock is
							// set.
							FinanceTradeOrder.UnitC.SelectedStock = order.UnitC.SelectedStock;
							if (order.UnitC.TradeTypeSource != null)
							{
								FinanceTradeOrder.UnitC.TradeTypeSource.SelectedValue = order.UnitC.TradeTypeSource.SelectedValue;
							}
						}
					}
				}
				BindRecord();
			}, ref _orderCts);
		}

		/// <summary>
		/// 新建流程Model
		/// </summary>
		private void AddFinanceTradeOrder()
		{
			//初始化标的下拉列表
			var stocks = new List<StockInfoItem>();
			// Codes come from TabModel.Arguments, split on spaces, tabs and newlines. With no
			// arguments two default codes are used, and codes that StockDictionary doesn't know
			// are skipped.
			var codes = new List<string>();
			if (!string.IsNullOrEmpty(TabModel.Arguments))
			{
				codes = TabModel.Arguments.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			}
			if (codes.Count == 0)
			{
				codes = new List<string> { "SH.510900", "SH.518880" };
			}
			foreach (var code in codes)
			{
				var stock = StockDictionary.GetStockItem(code);
				if (stock != null)
				{
					stocks.Add(stock);
				}
			}
			// Every field is reset here, because Stop also calls this method to clear the model
			// after a flow ends.
			FinanceTradeOrder.FundID = _account.FundID;
			FinanceTradeOrder.TradeType = _account.CreditFlag;
			FinanceTradeOrder.StrategyNo = _strategyNo;
			FinanceTradeOrder.ID = 0;
			FinanceTradeOrder.TradeNoList = new List<int>();
			FinanceTradeOrder.Amount = 0;
			FinanceTradeOrder.Status = "";
			FinanceTradeOrder.StatusText = "";
			FinanceTradeOrder.Progress = 0;
			FinanceTradeOrder.UnitA = new FixedFinanceUnitModel
			{
				StockSource = StockHelper.GetStockSource(stocks),
				PriceSource = StockHelper.GetPriceLevelSource(10),
			};
			FinanceTradeOrder.UnitBBuy = new FixedFinanceUnitModel
			{
				StockSource = StockHelper.GetStockSource(stocks),
				PriceSource = StockHelper.GetPriceLevelSource(10),
			};
			// The sell unit gets no stock or price list. RefreshOrder gives it the buy unit's
			// stock.
			FinanceTradeOrder.UnitBSell = new FixedFinanceUnitModel();
			FinanceTradeOrder.UnitC = new FixedFinanceUnitModel
			{
				PriceSource = StockHelper.GetPriceLevelSource(10),
			};

			//标的切换
			FinanceTradeOrder.UnitA.StockSource.SelectedIndexChanged += (obj, args) =>
			{
				// UnitC follows UnitA's stock. When A moves onto B's index, B moves to index 1 if
				// A is at 0 and to index 0 otherwise. For example, if A picks 1 while B is at 1, B
				// goes to 0.
				FinanceTradeOrder.UnitA.SelectedStock = StockDictionary.GetStockItem(FinanceTradeOrder.UnitA.StockSource.SelectedValue);
				FinanceTradeOrder.UnitC.SelectedStock = FinanceTradeOrder.UnitA.SelectedStock;

				if (FinanceTradeOrder.UnitA.StockSource.SelectedIndex == FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndex)
				{
					FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndex = FinanceTradeOrder.UnitA.StockSource.SelectedIndex == 0 ? 1 : 0;
					FinanceTradeOrder.UnitBBuy.SelectedStock = StockDictionary.GetStockItem(FinanceTradeOrder.UnitBBuy.StockSource.SelectedValue);
				}
			};
			FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndexChanged += (obj, args) =>
			{
				// The mirror rule applies here: B taking A's index pushes A to 1 or 0. A's own
				// handler then refreshes A's stock.
				FinanceTradeOrder.UnitBBuy.SelectedStock = StockDictionary.GetStockItem(FinanceTradeOrder.UnitBBuy.StockSource.SelectedValue);

				if (FinanceTradeOrder.UnitA.StockSource.SelectedIndex == FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndex)
				{
					FinanceTradeOrder.UnitA.StockSource.SelectedIndex = FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndex == 0 ? 1 : 0;
				}
			};
			// Stepping through -1 makes the assignment of 0 a real change, so A's handler fills
			// UnitA and UnitC even when the index was already 0. B is then set to 1, so the two
			// units start on different stocks.
			FinanceTradeOrder.UnitA.StockSource.SelectedIndex = -1;
			FinanceTradeOrder.UnitA.StockSource.SelectedIndex = 0;
			FinanceTradeOrder.UnitBBuy.StockSource.SelectedIndex = 1;
		}

		#endregion

		#region 评估、启动、终止

		/// <summary>
		/// 评估
		/// </summary>
		private void Estimate()
		{
			// Every early return goes through ShowMessage, which turns the controls back on. The
			// catch path falls through to the reset after the try block.
			IsOrderEnabled = false;
			TaskHelper.Run(() =>
			{
				try
				{
					//检查融资负债
					if (StockManager.GetPayFund(_account.FundID, "0") > 0)
					{
						ShowMessage("请先还清融资负债");
						return;
					}
					if (FinanceTradeOrder.Amount <= 0)
					{
						ShowMessage("单日目标可用资金无效");
						return;
					}
					if (FinanceTradeOrder.UnitA.SelectedStock == null || FinanceTradeOrder.UnitBBuy.SelectedStock == null)
					{
						ShowMessage("请选择执行单元标的");
						return;
					}
					// Only half of the margin counts. The target amount is multiplied by 10000
					// below, so it is entered in ten-thousand units.
					decimal marginRatio = 0.5m;
					var priceA = MarketManager.GetCurrentPrice(FinanceTradeOrder.UnitA.SelectedStock);
					var priceB = MarketManager.GetCurrentPrice(FinanceTradeOrder.UnitBBuy.SelectedStock);
					if (priceA == 0)
					{
						ShowMessage(string.Format("获取标的{0}价格失败", FinanceTradeOrder.UnitA.SelectedStock.StockName));
						return;
					}
					if (priceB == 0)
					{
						ShowMessage(string.Format("获取标的{0}价格失败", FinanceTradeOrder.UnitBBuy.SelectedStock.StockName));
						return;
					}
					var minLot = 100; //最小下单股数
					var maxQuantity = 1000000; //最大下单股数
					// Worked example: prices of 1.2 and 3.0 give a minimum of max(120, 300) = 300
					// for one 100-share lot of each, and a maximum of min(1,200,000, 3,000,000) =
					// 1,200,000 at one million shares.
					var minMoney = Math.Max(priceA * minLot, priceB * minLot);
					var maxMoney = Math.Min(priceA * maxQuantity, priceB * maxQuantity);
					if (_availableMargin * marginRatio < minMoney)
					{
						ShowMessage(string.Format("可用保证金 * 折扣率({0})不足最小资金{1:N2}万", marginRatio, StockHelper.GetTenThousandAmount(minMoney)));
						return;
					}
					if (FinanceTradeOrder.Amount * 10000 <= minMoney)
					{
						ShowMessage(string.Format("可用资金必须大于最小资金{0:N2}万", StockHelper.GetTenThousandAmount(minMoney)));
						return;
					}
					// Continuing the example with a margin of 400,000: half is 200,000, so the cap
					// becomes 200,000. A target of 10 means 100,000, which is above the minimum of
					// 300 and within the cap, so it passes.
					maxMoney = Math.Min(maxMoney, _availableMargin * marginRatio);
					if (FinanceTradeOrder.Amount * 10000 > maxMoney)
					{
						ShowMessage(string.Format("单日目标可用资金不能超过{0:N2}万", StockHelper.GetTenThousandAmount(maxMoney)));
						return;
					}

					// Start accepts the order only after these unit amounts are positive, which is
					// what makes an estimate a precondition of starting.
					FinanceTradeOrder.UnitA.Amount = FinanceTradeOrder.Amount;
					FinanceTradeOrder.UnitBBuy.Amount = FinanceTradeOrder.Amount;
					FinanceTradeOrder.UnitC.Amount = FinanceTradeOrder.Amount;
					ShowMessage("评估完成，可执行融易点策略");
				}
				catch (Exception ex)
				{
					LogHelper.Error("评估融易点异常", ex);
					WindowManager.ShowMessage("评估发生异常：" + ex.Message);
				}
				IsOrderEnabled = true;
			});
		}

		private void ShowMessage(string message)
		{
			IsOrderEnabled = true;
			WindowManager.ShowMessage(message);
		}

		/// <summary>
		/// 启动
		/// </summary>
		private void Start()
		{
			// Amounts are reset to zero by AddFinanceTradeOrder, so after a stop or a reset a new
			// estimate is needed before the next start.
			if (FinanceTradeOrder.UnitA.Amount > 0 && FinanceTradeOrder.UnitBBuy.Amount > 0)
			{
				var result = StrategyManager.StartFinanceTrade(FinanceTradeOrder);
				if (result.IsSuccess)
				{
					RefreshOrder();
					WindowManager.ShowMessage("启动融易点流程成功");
				}
				else
				{
					WindowManager.ShowMessage("启动融易点流程失败：" + result.Error);
				}
			} 
			else
			{
				WindowManager.ShowMessage("请先评估再执行");
			}
		}

		/// <summary>
		/// 终止
		/// </summary>
		private void Stop()
		{
			// A model that has never been started or refreshed has ID 0 and can't be stopped.
			if (FinanceTradeOrder.StrategyNo == 0 || FinanceTradeOrder.ID == 0)
			{
				WindowManager.ShowMessage("流程未启动");
				return;
			}
			if (FinanceTradeOrder.IsEnd)
			{
				WindowManager.ShowMessage("该流程已终止");
				return;
			}
			if (WindowManager.Confirm("确认终止流程？"))
			{
				IsOrderEnabled = false;

				TaskHelper.Run(() =>
				{
					// Whether the stop succeeds or fails, the model is reset, so the tab returns
					// to a fresh, unstarted order.
					var result = StockApi.StopFinanceTrade(_account.FundID, FinanceTradeOrder.StrategyNo, FinanceTradeOrder.ID, _account.CreditFlag, 'f');
					if (result.IsSuccess)
					{
						AddFinanceTradeOrder();
						WindowManager.ShowMessage("终止流程成功");
					}
					else
					{
						AddFinanceTradeOrder();
						WindowManager.ShowMessage(string.Format("终止流程失败：{0}\n流程已重置", result.Error));
					}
					IsOrderEnabled = true;
				});
			}

		}

		#endregion

		#region 补单
		/// <summary>
		/// A supplementary order is allowed only for a started flow that is paused. Its size comes
		/// from the latest record's matched amount divided by the current deal price.
		/// </summary>
		private void SupplyOrder(FixedFinanceOrder order)
		{
			if (order.ID == 0)
			{
				WindowManager.ShowMessage("流程未启动");
				return;
			}
			if (!order.IsPause)
			{
				WindowManager.ShowMessage("流程未暂停，不能补单");
				return;
			}
			var pageInfo = new PageInfo(1);
			// Only the first record of page one is used. Its ExecuteUnit, one of A, B1, B2 or C,
			// picks which unit's trade number and stock the order uses.
			var records = StrategyManager.GetFinanceTradeRecords(_account.FundID, _strategyNo, order.ID, pageInfo, 0, 0);
			if (records == null || records.Count == 0)
			{
				WindowManager.ShowMessage("没有查到执行流水，无法补单");
				return;
			}

			decimal sharePrice = 0;
			decimal matchAmount = 0;
			FixedFinanceRecord record = records.FirstOrDefault();
			FixedFinanceUnitModel unit = null;

			if (record.ExecuteUnit == "A")
			{
				unit = order.UnitA;
			}
			else if (record.ExecuteUnit == "B1")
			{
				unit = order.UnitBBuy;
			}
			else if (record.ExecuteUnit == "B2")
			{
				unit = order.UnitBSell;
			}
			else if(record.ExecuteUnit == "C")
			{
				unit = order.UnitC;
			}
			if (unit == null)
			{
				WindowManager.ShowMessage("补单出错，找不到执行单元");
				return;
			}
			var marketData = MarketManager.GetMarketData(record.StockCode, record.Market, 3, false);
			if (marketData == null || marketData.IsStop || marketData.NDealPrice == 0)
			{
				WindowManager.ShowMessage(string.Format("获取{0}的价格失败", unit.SelectedStock.StockName));
				return;
			}
			sharePrice = marketData.NDealPrice;
			if (sharePrice == 0)
			{
				return;
			}
			// Negative matched amounts count as zero. For example, 12,345 at a price of 2.5 gives
			// 4,938 shares before GetCeilQuantity adjusts the quantity.
			matchAmount = Math.Max(record.MatchAmount, 0);
			//当前成交数量
			var supplyTotal = StockHelper.GetCeilQuantity(matchAmount / sharePrice);
			// A stored entry with a different Total belongs to an earlier calculation and is
			// discarded. With the same Total, only what is left is ordered, so a Total of 5,000
			// with a Match of 3,000 leaves 2,000.
			var supply = _supplyOrders.FirstOrDefault(p => p.ID == order.ID);
			if (supply != null)
			{
				if (supplyTotal != supply.Total)
				{
					_supplyOrders.Remove(supply);
					_isSupplyOrdersChanged = true;
					supply = null;
				}
				else
				{
					//总数相等，更新补单数量
					supplyTotal = Math.Max(StockHelper.GetCeilQuantity(supplyTotal - supply.Match), 0);
				}
			}
			// Nothing is left to order when nothing was matched or no shares remain.
			if (supplyTotal == 0 || matchAmount == 0)
			{
				WindowManager.ShowMessage("该流程无需补单");
				return;
			}
			// Open cancellable orders on the unit's trade number block the supplementary order.
			// They are cancelled, and the user must try again.
			var orders = StrategyManager.GetStrategyOrder(_strategyNo, -1, unit.TradeNo, true, _account.FundID, 0);
			if (orders != null)
			{
				//有未废单委托，不能直接补单
				if (orders.Any(p => p.CancelEnabled))
				{
					// For example, a supplyTotal of 5,000 with 2,000 shares still unfilled in open
					// orders stores a Match of 3,000. The next attempt then finds the same Total
					// and orders the remaining 2,000.
					var otherTotal = orders.Where(p => p.CancelEnabled).Sum(p => p.OrderQuantity - p.MatchQuantity);
					//没有补单过，需要先计算
					if (supply == null && supplyTotal > otherTotal)
					{
						_supplyOrders.Add(new FixedFinanceSupplyOrder
						{
							ID = order.ID,
							Date = StockHelper.Now.ToString("yyyy-MM-dd"),
							Total = supplyTotal,
							Order = matchAmount,
							Match = supplyTotal - otherTotal,
							Amount = (supplyTotal - otherTotal) * sharePrice,
							Unit = record.ExecuteUnit
						});
						_isSupplyOrdersChanged = true;
					}
					TradeHelper.CancelOrder(orders.Where(p => p.CancelEnabled));
					WindowManager.ShowMessage("该流程有未成交的委托，已自动撤单，请再次尝试补单");
					return;
				}
			}
			if (WindowManager.Confirm(string.Format("执行单元{0}{1}{2}将按成交价委托{3:N0}股，为了流程能继续执行，零股可能会按整手下单",
				record.ExecuteUnit, record.MatchTypeText, unit.SelectedStock.StockName, supplyTotal), "确认补单"))
			{
				// The order is sent at the deal price with the record's buy/sell flag and credit
				// type, tagged supply under this strategy and unit trade number.
				var result = TradeHelper.OrderStock(_account.CreditFlag, record.Market, record.StockCode, record.BsFlag, sharePrice,
					supplyTotal, record.CreditType, _account.FundID, _strategyNo, unit.TradeNo, true, 0, "supply");

				if (result.IsSuccess)
				{
					// Tagging the order with the flow ID and trade numbers and caching it lets
					// UpdateDeal match its fills and restore the flow.
					result.Result.ID = order.ID;
					result.Result.TradeNoList = order.TradeNoList;
					GlobalCache.FinanceTradeOrderList.Add(result.Result);
					// A new entry starts with Match at zero. UpdateDeal adds fills to it until it
					// reaches Total.
					if (supply == null)
					{
						_supplyOrders.Add(new FixedFinanceSupplyOrder
						{
							ID = order.ID,
							Date = StockHelper.Now.ToString("yyyy-MM-dd"),
							Total = supplyTotal,
							Order = matchAmount,
							Unit = record.ExecuteUnit
						});
						_isSupplyOrdersChanged = true;
					}
				}
				else
				{
					WindowManager.ShowMessage(LocaleHelper.GetString("LOrderFailed", unit.SelectedStock.StockName, result.Error));
				}
			}
		}
		#endregion

		#region 成交处理

		/// <summary>
		/// Only deals for this account and strategy are handled. Cache updates run on the
		/// dispatcher thread, the same thread that SupplyOrder and the save timer use with
		/// _supplyOrders.
		/// </summary>
		private void UpdateDeal(CacheResult<StockDeal> cache)
		{
			if (cache.FundID == _account.FundID && cache.StrategyNo == _strategyNo)
			{
				ThreadDispatcher.Invoke(() =>
				{
					var orders = GlobalCache.FinanceTradeOrderList;
					//更新缓存
					foreach (var item in cache.List)
					{
						//这里不用加StrategyNo条件，因为成交中的strategyNo是流程那块分配的StrategyDealNo
						//缓存中找对应委托
						var order = orders.FirstOrDefault(p =>
							p.BsFlag == item.BsFlag &&
							p.CreditType == item.CreditType &&
							p.StockCode == item.StockCode &&
							p.Market == item.Market);
						// A cached order is matched by side, credit type, stock code and market,
						// and the first match wins. Only fills of type CJ add quantity and amount.
						if (order != null)
						{
							//更新缓存中的委托
							if (item.MatchType == MatchType.CJ)
							{
								order.MatchQuantity += item.MatchQuantity;
								order.MatchAmount += item.MatchAmount;

								//如果流程是暂停状态，有补单的情况下，委托恢复流程
								if (order.ID == FinanceTradeOrder.ID && FinanceTradeOrder.IsPause)
								{
									//从补单列表中进行统计
									var supply = _supplyOrders.FirstOrDefault(p => p.ID == order.ID);
									if (supply != null)
									{
										supply.Match += item.MatchQuantity;
										supply.Amount += item.MatchAmount;
										_isSupplyOrdersChanged = true;
									}
									// The supplementary order is complete when the order's filled
									// quantity reaches its ordered quantity, or the entry's Match
									// reaches its Total. For example, 2,000 ordered with 1,950
									// filled leaves 50 shares, which triggers a second cancel.
									if (StockHelper.GetCeilQuantity(order.MatchQuantity) >= order.OrderQuantity ||
										(supply != null && StockHelper.GetCeilQuantity(supply.Match) >= supply.Total))
									{
										//总撤单数量不足一手，需要再撤一次
										if (order.OrderQuantity > order.MatchQuantity && (order.OrderQuantity - order.MatchQuantity) < 100)
										{
											TradeHelper.CancelOrder(new List<StockOrder> { order });
										}
										//删除缓存中的委托，避免后续价格变化导致流程继续执行
										for (int i = orders.Count - 1; i >= 0; i--)
										{
											// Removing every cached order whose trade number
											// belongs to this flow stops later fills or price
											// moves from acting on it again.
											if (order.TradeNoList != null && order.TradeNoList.Contains(orders[i].TradeNo))
											{
												orders.RemoveAt(i);
											}
										}
										//解除暂停状态
										var orderAmount = order.OrderAmount;
										var matchQuantity = order.MatchQuantity;
										var matchAmount = order.MatchAmount;
										// When a supplementary entry exists, its stored order
										// value and accumulated fills are sent instead of the
										// single order's, and the entry is removed.
										if (supply != null)
										{
											orderAmount = supply.Order;
											matchQuantity = supply.Match;
											matchAmount = supply.Amount;
											_supplyOrders.Remove(supply);
											_isSupplyOrdersChanged = true;
										}
										var result = StockApi.RestoreFinanceTrade(_account.FundID, _strategyNo, order.TradeNo, 1,
											order.ID, 0, _account.CreditFlag, orderAmount, matchQuantity, matchAmount, 0, 0, 60, 0, 0, 'f');
										if (!result.IsSuccess)
										{
											WindowManager.ShowMessage(string.Format("恢复流程{0}失败：{1}", FinanceTradeOrder.ID, result.Error));
										}
									}
								}
							}
						}
						else
						{
							//缓存中没有，直接删除流程
							orders.Remove(order);
						}
					}
				});
			}
		}

		#endregion

		#region 添加流水记录

		/// <summary>
		/// Records are inserted at the top, so the newest appear first. The insert runs on the
		/// dispatcher because the event arrives on a background thread.
		/// </summary>
		private void AddRecord(FixedFinanceRecord record)
		{
			ThreadDispatcher.Invoke(() =>
			{
				RecordSource.Insert(0, record);
			});
		}

		#endregion

		#region 定时刷新

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataConvert.ToBoolean(e.NewValue))
			{
				StartTimer();
			}
			else
			{
				StopTimer();
			}
		}

		/// <summary>
		/// Any old timer is stopped first, so showing the view again doesn't leave two refresh
		/// timers running.
		/// </summary>
		private void StartTimer()
		{
			StopTimer();
			if (TIMER_INTERVAL > 0)
			{
				_timer = new DispatcherTimer();
				_timer.Interval = TimeSpan.FromSeconds(TIMER_INTERVAL);
				_timer.Tick += (obj, args) =>
				{
					RefreshList();
				};
				_timer.Start();
			}
		}

		private void StopTimer()
		{
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}
		}

		/// <summary>
		/// This runs every five seconds while the view is visible and from the refresh command.
		/// Only the status fields of the flow already in the model are updated, and nothing changes
		/// after it has ended.
		/// </summary>
		private void RefreshList()
		{
			TaskHelper.Run(() =>
			{
				//获取流程列表
				var result = StrategyManager.GetFinanceTradeOrder(_account.FundID, _strategyNo);
				if (result != null)
				{
					ThreadDispatcher.Invoke(() =>
					{
						foreach (var item in result)
						{
							//保存当前流程的进度
							if (FinanceTradeOrder.ID == item.ID && !FinanceTradeOrder.IsEnd)
							{
								// The trade number list is filled only when it is empty, so a list
								// that is already set is not overwritten.
								if (FinanceTradeOrder.TradeNoList == null || FinanceTradeOrder.TradeNoList.Count == 0)
								{
									FinanceTradeOrder.TradeNoList = item.TradeNoList;
								}
								FinanceTradeOrder.Status = item.Status;
								FinanceTradeOrder.StatusText = item.StatusText;
								FinanceTradeOrder.Progress = Math.Floor(item.Progress);
								if (item.UnitA != null)
								{
									FinanceTradeOrder.UnitA.Status = item.UnitA.Status;
								}
								if (item.UnitBBuy != null)
								{
									FinanceTradeOrder.UnitBBuy.Status = item.UnitBBuy.Status;
								}
								if (item.UnitBSell != null)
								{
									FinanceTradeOrder.UnitBSell.Status = item.UnitBSell.Status;
								}
								if (item.UnitC != null)
								{
									FinanceTradeOrder.UnitC.Status = item.UnitC.Status;
								}
							}
						}
					});
				}
				//绑定流水列表
				BindRecord();
			}, ref _orderCts);
		}
		#endregion
	}
}
