/*
 * Receives callbacks from the native feed, copies each raw buffer into a model object and
 * publishes it as an application event. OnReceiveData branches first on the market id and then on
 * the service id. Trade and algorithm payloads are text and go through JSON parsing, and futures
 * replies are split into a head and a body. Stock and option orders and deals are not published
 * one at a time: the Add methods gather them into buckets keyed by fund, strategy and trade
 * number. The timer from StartCacheTimer then flushes those buckets as batch events once per cache
 * period, and a single lock is shared by the Add methods and the flush.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Timers;
using Microsoft.Practices.Prism.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Common.Utils;
using Quant.Core;
using Quant.Core.Utils;
using Quant.Framework;
using Quant.UnifiedApi;
using static Quant.UnifiedApi.GlobalApi;
using static Quant.UnifiedApi.SipMarketApi;

namespace Quant.Services
{
	public class SipMessager
	{
		/// <summary>
		/// The ReceiveData check makes repeated calls do nothing, so the two delegates and three
		/// subscriptions are set up only once. The delegates are kept in GlobalCache statics, which
		/// holds references to them.
		/// </summary>
		public static void Init()
		{
			if (GlobalCache.ReceiveData == null)
			{
				GlobalCache.ReceiveData = new ONRECEIVEDATA(OnReceiveData);
				GlobalCache.ErrorMsg = new ONERRORMSG(OnError);
				// Deal batches published by CheckCacheExpire are handled by TradeHelper on a
				// background thread rather than on the publishing thread.
				ServiceProvider.GetEvent<StrategyDealsReceivedEvent>().Subscribe(TradeHelper.DealReportsReceived, ThreadOption.BackgroundThread);
				ServiceProvider.GetEvent<StrategyOrderAddedEvent>().Subscribe(StrategyOrderAdded);
				ServiceProvider.GetEvent<OptionOrderAddedEvent>().Subscribe(OptionOrderAdded);
			}
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets the catch in this method also receive
		/// corrupted-state exceptions, such as an access violation from marshaling a bad pointer.
		/// Nothing is read while the market server is flagged as disconnected.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		public static void OnReceiveData(IntPtr pUserParam, int nDate, int nMarketId, string sCode, string sName, int nServiceId, IntPtr pData, int nLen)
		{
			if (!ServerManager.IsMarketServerConnected)
			{
				return;
			}
			// Stays empty for binary payloads, so only text payloads reach the debug stream at the
			// end.
			string message = string.Empty;
			try
			{
				if (nMarketId == 0)
				{
					if (nServiceId == 1 || nServiceId == 2)
					{
						// PtrToStringAnsi with a length reads exactly nLen bytes, so the text need
						// not be zero terminated.
						message = Marshal.PtrToStringAnsi(pData, nLen);
					}
					if (nServiceId == 1)
					{
						ProcessTradeMessage(message);
					}
					else if (nServiceId == 2)
					{
						ProcessAlgorithmicMessage(message);
					}
					else if (nServiceId == 3)
					{
						CThostFtdcMessageHead messageHead = (CThostFtdcMessageHead)Marshal.PtrToStructure(pData, typeof(CThostFtdcMessageHead));
						// The body starts right after the marshaled head; for example, a 16-byte
						// head at address 0x1000 puts the body at 0x1010.
						IntPtr body = new IntPtr(pData.ToInt64() + Marshal.SizeOf(messageHead));
						ProcessFuturesMessage(messageHead, body);
					}
				}
				else if (nMarketId == 1 || nMarketId == 2)
				{
					if (nServiceId == 7)
					{
						// The code and name come from the callback arguments, not from the struct.
						StockKData kData = MarketManager.GetStockKData((Stock_KData)Marshal.PtrToStructure(pData, typeof(Stock_KData)));
						kData.Market = MarketManager.GetMarketByID(nMarketId.ToString());
						kData.StockCode = sCode;
						kData.StockName = sName;
						ServiceProvider.GetEvent<StockKDataChangedEvent>().Publish(kData);
					}
					else if ((nMarketId == 1 && nServiceId == 9) || (nMarketId == 2 && nServiceId == 6))
					{
						// Level one snapshots use service 9 on market 1 and service 6 on market 2.
						// Market 1 with service 6, or market 2 with service 9, matches no branch
						// and is ignored.
						Stock_MarketDataL1 dataL1 = (Stock_MarketDataL1)Marshal.PtrToStructure(pData, typeof(Stock_MarketDataL1));
						int digits = MarketManager.GetPriceDigits(sCode, nMarketId.ToString());
						string market = MarketManager.GetMarketByID(nMarketId.ToString());
						MarketRealData realData = MarketManager.GetMarketData(dataL1, digits, market, 100m);
						realData.MarketID = nMarketId.ToString();
						realData.Market = market;
						realData.StockCode = sCode;
						realData.StockName = sName;
						ServiceProvider.GetEvent<MarketDataChangedEvent>().Publish(realData);
					}
					else if (nServiceId == 4)
					{
						// The steps match the level one branch but read Stock_MarketDataL2.
						Stock_MarketDataL2 dataL2 = (Stock_MarketDataL2)Marshal.PtrToStructure(pData, typeof(Stock_MarketDataL2));
						int digits = MarketManager.GetPriceDigits(sCode, nMarketId.ToString());
						string market = MarketManager.GetMarketByID(nMarketId.ToString());
						MarketRealData realData = MarketManager.GetMarketData(dataL2, digits, market, 100m);
						realData.MarketID = nMarketId.ToString();
						realData.Market = market;
						realData.StockCode = sCode;
						realData.StockName = sName;
						ServiceProvider.GetEvent<MarketDataChangedEvent>().Publish(realData);
					}
					else if (nServiceId == 1)
					{
						StockStepTrade stepTrade = null;
						if (nMarketId == 1)
						{
							// Each market has its own struct layout, and both layouts are
							// converted with the same argument 3.
							stepTrade = MarketManager.GetStockStepTrade((SH_StockStepTrade)Marshal.PtrToStructure(pData, typeof(SH_StockStepTrade)), 3);
						}
						else
						{
							stepTrade = MarketManager.GetStockStepTrade((SZ_StockStepTrade)Marshal.PtrToStructure(pData, typeof(SZ_StockStepTrade)), 3);
						}
						// A null result or a price of zero or less is dropped, so only trades with
						// a positive price are published.
						if (stepTrade != null && stepTrade.Price > decimal.Zero)
						{
							stepTrade.MarketID = nMarketId.ToString();
							stepTrade.Market = MarketManager.GetMarketByID(stepTrade.MarketID);
							stepTrade.StockCode = sCode;
							ServiceProvider.GetEvent<StockStepTradeEvent>().Publish(stepTrade);
						}
					}
					else if (nServiceId == 0)
					{
						// Index data gets its market name from the id and its code and name from
						// the callback.
						Stock_IndexData rawIndex = (Stock_IndexData)Marshal.PtrToStructure(pData, typeof(Stock_IndexData));
						string market = MarketManager.GetMarketByID(nMarketId.ToString());
						StockIndexData indexData = MarketManager.GetIndexData(rawIndex);
						indexData.Market = market;
						indexData.StockCode = sCode;
						indexData.StockName = sName;
						ServiceProvider.GetEvent<StockIndexDataChangedEvent>().Publish(indexData);
					}
				}
				else if (nMarketId == 3 || nMarketId == 4 || nMarketId == 5 || nMarketId == 6)
				{
					// Futures markets 3 to 6 handle only service 1, and other services are
					// ignored.
					if (nServiceId == 1)
					{
						Futures_MarketData futuresData = (Futures_MarketData)Marshal.PtrToStructure(pData, typeof(Futures_MarketData));
						int digits = MarketManager.GetPriceDigits(sCode, nMarketId.ToString());
						MarketRealData realData = MarketManager.GetFuturesMarketData(futuresData, digits);
						realData.MarketID = nMarketId.ToString();
						realData.Market = MarketManager.GetMarketByID(realData.MarketID);
						realData.StockCode = sCode;
						realData.StockName = sName;
						ServiceProvider.GetEvent<MarketDataChangedEvent>().Publish(realData);
					}
				}
				else if (nMarketId == 8)
				{
					// Option snapshots take only the security id from sCode; sName is not used
					// here.
					OptionMarketData optionData = MarketManager.GetOptionMarketData((SHOP_MarketData)Marshal.PtrToStructure(pData, typeof(SHOP_MarketData)), 4);
					optionData.SecurityID = sCode;
					ServiceProvider.GetEvent<OptionMarketDataChangedEvent>().Publish(optionData);
				}
				else if (nMarketId == 9)
				{
					// Market 9 passes fixed arguments 3, an empty string and decimal.One, instead
					// of the looked-up digits and 100m used by the stock branches.
					MarketRealData realData = MarketManager.GetHKMarketData(((PomdPacket)Marshal.PtrToStructure(pData, typeof(PomdPacket))).MarketData, 3, "", decimal.One);
					realData.MarketID = nMarketId.ToString();
					realData.Market = MarketManager.GetMarketByID(realData.MarketID);
					realData.StockCode = sCode;
					realData.StockName = sName;
					ServiceProvider.GetEvent<MarketDataChangedEvent>().Publish(realData);
				}
				else if (nMarketId == 10)
				{
					if (nServiceId == 1)
					{
						message = Marshal.PtrToStringAnsi(pData, nLen);
						// The first four characters are cut off before the text goes to
						// OptionManager, so a message of four characters or fewer is ignored. For
						// example, "ABCD{...}" passes only "{...}".
						if (message.Length > 4)
						{
							OptionManager.ProcessOptionMessage(message.Substring(4), sCode, sName);
						}
					}
				}
				else if (nMarketId == 11)
				{
					OptionMarketData optionData = MarketManager.GetSZOptionMarketData((SZOP_MarketData)Marshal.PtrToStructure(pData, typeof(SZOP_MarketData)), 4);
					optionData.SecurityID = sCode;
					ServiceProvider.GetEvent<OptionMarketDataChangedEvent>().Publish(optionData);
				}
			}
			catch (Exception ex)
			{
				// Parse and marshal failures are logged here rather than thrown back into the
				// native caller.
				LogHelper.Error("解析消息失败", ex);
			}
			// This runs even after a failure, so a text payload that could not be parsed still
			// reaches the debug view.
			if (LogHelper.IsDebug && !string.IsNullOrEmpty(message))
			{
				PublishDebugMessage(message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		public static void OnError(IntPtr pUserParam, int nError, int nErrSource, uint uData)
		{
			// Only a positive error code marks the market data API as disconnected. Zero or
			// negative codes, the error source and uData are ignored, and nothing here sets the
			// flag back to connected.
			if (nError > 0)
			{
				GlobalCache.MdApi.IsConnected = false;
			}
		}

		/// <summary>
		/// Routes one JSON trade message by nInterfaceNo and then, separately, by MessageType, so
		/// one message may act in both places.
		/// </summary>
		private static void ProcessTradeMessage(string message)
		{
			string messageType = string.Empty;
			string interfaceNo = string.Empty;
			string counterType = string.Empty;
			string strategyTypeText = string.Empty;
			char[] trimChars = new char[] { '\\', '"' };
			try
			{
				// The search targets the escaped form \"nCounterType\", which matches a key inside
				// a JSON string nested in the message.
				counterType = StringUtils.GetQueryParam(message, "\\\"nCounterType\\\"", ",", ":", false);
				strategyTypeText = StringUtils.GetQueryParam(message, "\\\"strStrategyType\\\"", ",", ":", false);
				// Strips the backslashes and quotes around the raw value; for example,
				// \"Strategy\" becomes Strategy.
				strategyTypeText = strategyTypeText.Trim(trimChars);
				// If an exception is thrown later in the switch, messageType is already set, so
				// the MessageType handling after the catch still runs.
				JObject json = (JObject)JsonConvert.DeserializeObject(message);
				if (json.Property("MessageType") != null)
				{
					messageType = json.GetValue("MessageType").ToString();
				}
				if (json.Property("nInterfaceNo") != null)
				{
					interfaceNo = json.GetValue("nInterfaceNo").ToString();
				}
				// A top-level nCounterType is used only when the escaped search found none.
				if (json.Property("nCounterType") != null && string.IsNullOrEmpty(counterType))
				{
					counterType = json.GetValue("nCounterType").ToString();
				}
				StrategyTypeEnum strategyType = StrategyTypeEnum.Normal;
				if (!string.IsNullOrEmpty(strategyTypeText))
				{
					strategyType = EnumUtils.GetEnum<StrategyTypeEnum>(strategyTypeText);
				}
				// Either key forces ETFArbitrage, whatever strStrategyType said.
				if (message.Contains("objPremiumInfo") || message.Contains("strStkCode0"))
				{
					strategyType = StrategyTypeEnum.ETFArbitrage;
				}
				if (!string.IsNullOrEmpty(interfaceNo))
				{
					switch (interfaceNo)
					{
						case "1":
							// For interface 1, counter type 2 means an option order; anything else
							// is parsed as a single stock order and marked open.
							if (counterType == "2")
							{
								AddOptionOrder(OptionManager.GetOptionOrderMessage(message));
							}
							else
							{
								StockOrder order = StockManager.GetStockOrder(message);
								order.PositionStatus = PositionStatus.Open;
								AddStockOrder(order);
							}
							break;
						case "2":
							{
								// The batch key is searched in its plain quoted form here, not in
								// the escaped form used above.
								string batchNo = StringUtils.GetQueryParam(message, "\"strBatchno\"", ",", ":", false).Trim(trimChars);
								// A message with neither nMsgType nor a batch number is dropped.
								if (!message.Contains("nMsgType") && string.IsNullOrEmpty(batchNo))
								{
									break;
								}
								// For interface 2 the option counter type is 23.
								if (counterType == "23")
								{
									AddOptionOrder(OptionManager.GetOptionOrderMessage(message));
									break;
								}
								// Counter type 18 or a batch number means the message may carry
								// several orders.
								if (counterType == "18" || !string.IsNullOrEmpty(batchNo))
								{
									DataListResult<StockOrder> result = StockManager.GetStockOrders(message);
									// On a failed parse the batch is only counted in TradeHelper,
									// and no order is added.
									if (!result.IsSuccess)
									{
										TradeHelper.CountMarginOrder(batchNo);
										break;
									}
									ObservableCollection<StockOrder> orders = result.Result;
									// Entries whose Ordersno is "0" are skipped unless IsTrash is
									// set. Each accepted order is added to margin tracking unless
									// TradeHelper already holds its fund and InOrdersno pair.
									foreach (StockOrder order in orders.Where(p => p.Ordersno != "0" || p.IsTrash))
									{
										order.PositionStatus = PositionStatus.Open;
										AddStockOrder(order);
										if (!TradeHelper.HasMarginOrder(order.FundID, order.InOrdersno))
										{
											TradeHelper.AddMarginOrder(order);
										}
									}
									// The batch number is released only if the batch is non-empty,
									// no entry was skipped, and TradeHelper's count equals the
									// order count. For example, three orders with real numbers and
									// a count of 3 release it, while a single "0" entry keeps it.
									if (orders.Count > 0 && orders.Count(p => p.Ordersno == "0" && !p.IsTrash) == 0 && TradeHelper.GetMarginNoOrderCount(batchNo) == orders.Count)
									{
										TradeHelper.RemoveMarginNo(batchNo);
									}
									break;
								}
								// With neither a batch number nor counter type 18, the message is
								// one order.
								StockOrder singleOrder = StockManager.GetStockOrder(message);
								singleOrder.PositionStatus = PositionStatus.Open;
								AddStockOrder(singleOrder);
								break;
							}
						case "3":
							{
								// Deals with a negative TradeNo are dropped, for both options and
								// stocks.
								if (counterType == "23")
								{
									OptionDeal optionDeal = OptionManager.GetOptionDealMessage(message);
									if (optionDeal.TradeNo >= 0)
									{
										AddOptionDeal(optionDeal);
									}
									break;
								}
								StockDeal deal = StockManager.GetStockDeal(message);
								if (deal.TradeNo < 0)
								{
									break;
								}
								if (strategyType == StrategyTypeEnum.Strategy)
								{
									// Strategy deals are published at once as well as being queued
									// by AddStockDeal for the batched flush.
									ServiceProvider.GetEvent<StrategyDealReportEvent>().Publish((StockDeal)deal.Clone());
								}
								AddStockDeal(deal);
								break;
							}
						case "5":
							{
								StockOrder cancelOrder = StockManager.GetCancelOrder(message);
								// The cached order with the same fund and order number fills in
								// market, code, name, strategy and trade numbers, if one exists.
								StockOrder cachedOrder = GlobalCache.GetCancelOrder(cancelOrder.FundID, cancelOrder.Ordersno);
								if (cachedOrder != null)
								{
									cancelOrder.Market = cachedOrder.Market;
									cancelOrder.StockCode = cachedOrder.StockCode;
									cancelOrder.StockName = cachedOrder.StockName;
									cancelOrder.StrategyNo = cachedOrder.StrategyNo;
									cancelOrder.TradeNo = cachedOrder.TradeNo;
								}
								// A successful cancel ends here; only a failed one produces a
								// notice and an error event.
								if (!cancelOrder.HasError)
								{
									break;
								}
								StockLog log = new StockLog();
								log.CustID = cancelOrder.CustID;
								log.FundID = cancelOrder.FundID;
								log.StrategyNo = cancelOrder.StrategyNo;
								log.TradeNo = cancelOrder.TradeNo;
								log.Content = LocaleHelper.GetString("LCancelOrderFailed", cancelOrder.StockName, cancelOrder.Error);
								StockManager.PublishNotice(log.Content, cancelOrder.CreatedOn);
								ServiceProvider.GetEvent<StockOrderErrorEvent>().Publish(cancelOrder);
								break;
							}
						case "7-1":
							{
								TradingMessage tradingMessage = StockManager.GetTradingMessage(message);
								ServiceProvider.GetEvent<TradingMessageEvent>().Publish(tradingMessage);
								break;
							}
						case "7-2":
							{
								TodayVolumeMessage volumeMessage = StockManager.GetTodayVolumeMessage(message);
								ServiceProvider.GetEvent<TodayVolumeMessageEvent>().Publish(volumeMessage);
								break;
							}
						case "101":
						case "201":
							// Interfaces 101 and 201 share this handling, and strategy types other
							// than Procedural and ETFArbitrage are ignored.
							if (strategyType == StrategyTypeEnum.Procedural)
							{
								DynamicReport report = StockManager.GetDynamicReport(message);
								ServiceProvider.GetEvent<ProcDynamicReportEvent>().Publish((DynamicReport)report.Clone());
							}
							else if (strategyType == StrategyTypeEnum.ETFArbitrage)
							{
								WapOrderReport etfReport = StockManager.GetETFOrderReport(message);
								ServiceProvider.GetEvent<ETFOrderReportEvent>().Publish(etfReport);
							}
							break;
						case "203":
							{
								// The strategy number is read up to the closing brace.
								string strategyNo = StringUtils.GetQueryParam(message, "\\\"nStrategyno\\\"", "}", ":", false);
								if (strategyType == StrategyTypeEnum.Procedural)
								{
									ProceduralRecord procRecord = StockManager.GetProceduralRecord(message);
									ServiceProvider.GetEvent<ProcRecordAddedEvent>().Publish(procRecord);
								}
								else if (strategyType == StrategyTypeEnum.FixedFinance)
								{
									FixedFinanceRecord financeRecord = StockManager.GetFixedFinanceRecord(message);
									ServiceProvider.GetEvent<FixedFinanceRecordAddedEvent>().Publish(financeRecord);
								}
								else if (strategyType == StrategyTypeEnum.ETFArbitrage)
								{
									ETFMarketItem marketItem = StockManager.GetETFArbitrageMarket(message);
									ServiceProvider.GetEvent<ETFArbitrageMarketEvent>().Publish(marketItem);
								}
								// The auto ETF record for these two strategy numbers is published
								// in addition to whichever strategy-type branch ran.
								if (strategyNo == "10035" || strategyNo == "10037")
								{
									FixedFinanceRecord autoRecord = StockManager.GetAutoETFTradeRecord(message);
									ServiceProvider.GetEvent<AutoETFTradeRecordAddedEvent>().Publish(autoRecord);
								}
								break;
							}
						case "9669":
							{
								// The parameter is always published. A notice follows only when
								// its status is Changed, and it names the module or the strategy
								// according to RiskType.
								RiskParameter riskParameter = StockManager.GetRiskParameter(message);
								ServiceProvider.GetEvent<RiskParameterChangedEvent>().Publish(riskParameter);
								if (riskParameter.Status == RiskStatus.Changed)
								{
									StockManager.PublishNotice(string.Format("{0}风控参数已改变", riskParameter.RiskType == RiskType.Module ? "模块：" + riskParameter.ModuleName : "策略：" + riskParameter.StrategyName), null);
								}
								break;
							}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析消息失败", ex);
			}
			// This part sits outside the try, so an exception from these parsers goes up to the
			// catch in OnReceiveData.
			if (!string.IsNullOrEmpty(messageType))
			{
				if (messageType == "4")
				{
					Notice notice = StockManager.GetLatestNotice(message);
					if (notice != null && !string.IsNullOrEmpty(notice.Title))
					{
						StockManager.PublishNotice(notice);
					}
				}
				else if (messageType == "5")
				{
					TradeSignalParam signal = Serializer.ParseJson<TradeSignalParam>(message);
					// Signals with an empty basket list are not published.
					if (signal != null && signal.BasketInfos.Count > 0)
					{
						ServiceProvider.GetEvent<TradeSignalEvent>().Publish(signal);
					}
				}
				else if (messageType == "6")
				{
					StrategyApproveParam approve = Serializer.ParseJson<StrategyApproveParam>(message);
					if (approve != null)
					{
						ServiceProvider.GetEvent<StrategyApproveEvent>().Publish(approve);
					}
				}
			}
		}

		/// <summary>
		/// Parses the message as JSON first. It falls back to key=value pairs split by semicolons
		/// when parsing fails or either key is absent, so "strategytype=Quote;nInterfaceNo=101"
		/// yields Quote and 101.
		/// </summary>
		private static void ProcessAlgorithmicMessage(string message)
		{
			string interfaceNo = "";
			string strategyTypeText = "";
			try
			{
				JObject json = (JObject)JsonConvert.DeserializeObject(message);
				strategyTypeText = json.GetValue("strategytype").ToString();
				interfaceNo = json.GetValue("nInterfaceNo").ToString();
			}
			catch
			{
				strategyTypeText = StringUtils.GetQueryParam(message, "strategytype", ";", "=", false);
				interfaceNo = StringUtils.GetQueryParam(message, "nInterfaceNo", ";", "=", false);
			}
			StrategyTypeEnum strategyType = StrategyTypeEnum.Normal;
			if (!string.IsNullOrEmpty(strategyTypeText))
			{
				strategyType = EnumUtils.GetEnum<StrategyTypeEnum>(strategyTypeText);
			}
			// Only Sequence, Quote and Procedural are handled. Sequence and Quote both react to
			// interface 101 but publish different events.
			switch (strategyType)
			{
				case StrategyTypeEnum.Sequence:
					if (interfaceNo == "101")
					{
						DynamicReport report = StockManager.GetDynamicReport(message);
						ServiceProvider.GetEvent<SequenceDynamicReportEvent>().Publish((DynamicReport)report.Clone());
					}
					break;
				case StrategyTypeEnum.Quote:
					if (interfaceNo == "101")
					{
						DynamicReport report = StockManager.GetDynamicReport(message);
						ServiceProvider.GetEvent<QuoteDynamicReportEvent>().Publish((DynamicReport)report.Clone());
					}
					break;
				case StrategyTypeEnum.Procedural:
					if (interfaceNo == "101")
					{
						WapOrderReport orderReport = StockManager.GetWapOrderReport(message);
						ServiceProvider.GetEvent<ProcOrderReportEvent>().Publish((WapOrderReport)orderReport.Clone());
					}
					else if (interfaceNo == "203")
					{
						ProceduralRecord record = StockManager.GetProceduralRecord(message);
						ServiceProvider.GetEvent<ProcRecordAddedEvent>().Publish(record);
					}
					break;
			}
		}

		/// <summary>
		/// Reads the body as the struct type named in the head and gives it to FuturesApi, keyed by
		/// TargetID. IsLast counts as true for any nonzero value. Unknown types are logged and the
		/// body is never read.
		/// </summary>
		public static void ProcessFuturesMessage(CThostFtdcMessageHead messageHead, IntPtr pData)
		{
			// The head's record type names the struct that follows it; an error ends the call.
			Type type;
			switch (messageHead.MessageType)
			{
				case CThostFtdcMessageHead.RspInfo:
					Quant.Futures.FuturesApi.RaiseError(messageHead.TargetID, (CThostFtdcRspInfoField)Marshal.PtrToStructure(pData, typeof(CThostFtdcRspInfoField)));
					return;
				case CThostFtdcMessageHead.RspUserLogin: type = typeof(CThostFtdcRspUserLoginField); break;
				case CThostFtdcMessageHead.UserLogout: type = typeof(CThostFtdcUserLogoutField); break;
				case CThostFtdcMessageHead.TradingAccount: type = typeof(CThostFtdcTradingAccountField); break;
				case CThostFtdcMessageHead.InvestorPosition: type = typeof(CThostFtdcInvestorPositionField); break;
				case CThostFtdcMessageHead.Order: type = typeof(CThostFtdcOrderField); break;
				case CThostFtdcMessageHead.ArbitrageOrder: type = typeof(CThostFtdcArbitrageOrderField); break;
				default:
					LogHelper.Error("未知的期货应答类型：" + messageHead.MessageType);
					return;
			}
			Quant.Futures.FuturesApi.AddCache(messageHead.TargetID, Marshal.PtrToStructure(pData, type), messageHead.IsLast != 0);
		}

		public static void PublishDebugMessage(string message)
		{
			// Time is the local DateTime.Now when the item is published.
			DebugInfoItem item = new DebugInfoItem { Time = DateTime.Now, Content = message };
			ServiceProvider.GetEvent<DebugMessageAddedEvent>().Publish(item);
		}

		/// <summary>
		/// Failed orders are reported once per fund and InOrdersno and never enter the batch cache.
		/// Successful ones are first matched against deals that arrived earlier, then queued under
		/// their fund, strategy and trade key for the next flush.
		/// </summary>
		public static void AddStockOrder(StockOrder order)
		{
			if (order.HasError)
			{
				// For example, fund F1 with InOrdersno 77 gives the key F1_77, and any later
				// failure with that key returns here.
				string trashKey = string.Format("{0}_{1}", order.FundID, order.InOrdersno);
				if (_trashOrders.ContainsKey(trashKey))
				{
					return;
				}
				_trashOrders.TryAdd(trashKey, order);
				StockLog log = new StockLog();
				log.StrategyNo = order.StrategyNo;
				log.TradeNo = order.TradeNo;
				log.IsError = true;
				string result = string.Format("{0}：{1}", LocaleHelper.GetString("LFail"), order.Error);
				string tradeType = StockHelper.GetTradeType(order.BsFlag, "", order.CreditType);
				// The fund prefix is added only for another fund's order. Otherwise Content starts
				// as null, and += treats null as an empty string.
				if (order.FundID != AccountManager.Account.FundID)
				{
					log.Content = LocaleHelper.GetString("LLogFundFormat", order.FundID);
				}
				log.Content += LocaleHelper.GetString("LLogOrderFormat", order.StockName, tradeType, result, order.OrderQuantity, StockHelper.GetPrice(order.OrderPrice, 3));
				log.Remark = string.Format("网卡地址：{0}，IP地址：{1}", GlobalCache.MacAddress, GlobalCache.PublicIP);
				DateTime logDate = StockHelper.Now;
				// An order without a creation time is logged at the current StockHelper time.
				if (order.CreatedOn != DateTime.MinValue)
				{
					logDate = order.CreatedOn;
				}
				log.LogDate = logDate;
				StockManager.PublishNotice(log.Content, logDate);
				ServiceProvider.GetEvent<StockLogEvent>().Publish(log);
				ServiceProvider.GetEvent<StockOrderErrorEvent>().Publish(order);
				return;
			}
			lock (_lock)
			{
				string key = string.Format("{0}_{1}_{2}", order.FundID, order.StrategyNo, order.TradeNo);
				// Deals that arrived before their order wait in _dealList. Each deal with the same
				// fund and order number updates the strategy order and is flagged matched, as is
				// the first deal for that order in the same bucket.
				List<StockDeal> deals = _dealList.Where(p => p.FundID == order.FundID && p.Ordersno == order.Ordersno).ToList();
				if (deals.Count > 0)
				{
					for (int i = 0; i < deals.Count; i++)
					{
						StockDeal deal = deals[i];
						StrategyManager.UpdateStrategyOrder(order, deal);
						deal.IsMatched = true;
						if (_dictDeals.ContainsKey(key))
						{
							StockDeal cachedDeal = _dictDeals[key].List.FirstOrDefault(p => p.Ordersno == order.Ordersno);
							if (cachedDeal != null)
							{
								cachedDeal.IsMatched = true;
							}
						}
					}
				}
				CacheResult<StockOrder> cache;
				if (_dictOrders.ContainsKey(key))
				{
					cache = _dictOrders[key];
				}
				else
				{
					cache = new CacheResult<StockOrder>
					{
						FundID = order.FundID,
						StrategyNo = order.StrategyNo,
						TradeNo = order.TradeNo,
						Expired = DateTime.Now.AddSeconds(_cacheSeconds),
						List = new List<StockOrder>()
					};
					_dictOrders.Add(key, cache);
				}
				// Insert(0) keeps each bucket newest first.
				cache.List.Insert(0, order);
			}
		}

		/// <summary>
		/// Every deal is also appended to _dealList so that an order arriving later can find it.
		/// Updating _addedDate postpones the clearing of that list in CheckCacheExpire.
		/// </summary>
		public static void AddStockDeal(StockDeal deal)
		{
			string key = string.Format("{0}_{1}_{2}", deal.FundID, deal.StrategyNo, deal.TradeNo);
			lock (_lock)
			{
				_dealList.Add(deal);
				_addedDate = DateTime.Now;
				CacheResult<StockDeal> cache;
				if (_dictDeals.ContainsKey(key))
				{
					cache = _dictDeals[key];
				}
				else
				{
					cache = new CacheResult<StockDeal>
					{
						FundID = deal.FundID,
						StrategyNo = deal.StrategyNo,
						TradeNo = deal.TradeNo,
						Expired = DateTime.Now.AddSeconds(_cacheSeconds),
						List = new List<StockDeal>()
					};
					_dictDeals.Add(key, cache);
				}
				cache.List.Insert(0, deal);
			}
		}

		public static void AddOptionOrder(OptionOrder order)
		{
			// Failed option orders only produce a notice; unlike stock orders, they are not
			// de-duplicated.
			if (order.HasError)
			{
				StockLog log = new StockLog();
				log.StrategyNo = order.StrategyNo;
				log.TradeNo = order.TradeNo;
				string coveredText = "非备兑";
				string result = string.Format("{0}：{1}", LocaleHelper.GetString("LFail"), order.Error);
				string tradeType = StockHelper.GetOptionTradeType(order.StockBusiness, order.IsWithdraw, ref coveredText);
				if (order.FundID != AccountManager.Account.FundID)
				{
					log.Content = LocaleHelper.GetString("LLogFundFormat", order.FundID);
				}
				log.Content += LocaleHelper.GetString("LLogOrderFormat", order.OptionName, tradeType, result, order.OrderQuantity, StockHelper.GetPrice(order.OrderPrice, 3));
				log.Remark = order.Error;
				DateTime logDate = StockHelper.Now;
				if (order.CreatedOn != DateTime.MinValue)
				{
					logDate = order.CreatedOn;
				}
				StockManager.PublishNotice(log.Content, logDate);
				return;
			}
			string key = string.Format("{0}_{1}_{2}", order.FundID, order.StrategyNo, order.TradeNo);
			OptionDeal deal;
			lock (_lock)
			{
				// The index key joins fund and order id with no separator, so F1 and 123 give
				// F1123.
				if (_optionDealsByOrder.TryGetValue(order.FundID + order.OrderID, out deal))
				{
					StrategyManager.UpdateStrategyOrder(order, deal);
					deal.IsMatched = true;
					if (_dictOptionDeals.ContainsKey(key))
					{
						OptionDeal cachedDeal = _dictOptionDeals[key].List.FirstOrDefault(p => p.OrderID == order.OrderID);
						if (cachedDeal != null)
						{
							cachedDeal.IsMatched = true;
						}
					}
				}
				CacheResult<OptionOrder> cache;
				if (_dictOptionOrders.ContainsKey(key))
				{
					cache = _dictOptionOrders[key];
				}
				else
				{
					cache = new CacheResult<OptionOrder>
					{
						FundID = order.FundID,
						StrategyNo = order.StrategyNo,
						TradeNo = order.TradeNo,
						Expired = DateTime.Now.AddSeconds(_cacheSeconds),
						List = new List<OptionOrder>()
					};
					_dictOptionOrders.Add(key, cache);
				}
				cache.List.Insert(0, order);
			}
		}

		public static void AddOptionDeal(OptionDeal deal)
		{
			string key = string.Format("{0}_{1}_{2}", deal.FundID, deal.StrategyNo, deal.TradeNo);
			lock (_lock)
			{
				// TryAdd keeps the first deal stored for a key, so a later deal for the same order
				// is still queued for the flush but is never the one matched.
				_optionDealsByOrder.TryAdd(deal.FundID + deal.OrderID, deal);
				_addedDate = DateTime.Now;
				CacheResult<OptionDeal> cache;
				if (_dictOptionDeals.ContainsKey(key))
				{
					cache = _dictOptionDeals[key];
				}
				else
				{
					cache = new CacheResult<OptionDeal>
					{
						FundID = deal.FundID,
						StrategyNo = deal.StrategyNo,
						TradeNo = deal.TradeNo,
						Expired = DateTime.Now.AddSeconds(_cacheSeconds),
						List = new List<OptionDeal>()
					};
					_dictOptionDeals.Add(key, cache);
				}
				cache.List.Insert(0, deal);
			}
		}

		/// <summary>
		/// Elapsed fires every _cacheSeconds, so 1 second gives 1000 ms. System.Timers.Timer raises
		/// it on a thread pool thread, which is why the caches share _lock.
		/// </summary>
		public static void StartCacheTimer()
		{
			_timer = new Timer();
			_timer.Interval = _cacheSeconds * 1000;
			_timer.Elapsed += new ElapsedEventHandler(CheckCacheExpire);
			_timer.Start();
		}

		/// <summary>
		/// Orders submitted by a strategy are marked published, so the flush keeps them out of
		/// order notices but still includes them in the bucket event.
		/// </summary>
		private static void StrategyOrderAdded(StockOrder order)
		{
			try
			{
				order.IsPublished = true;
				AddStockOrder(order);
			}
			catch (Exception ex)
			{
				LogHelper.Error("添加委托缓存异常", ex);
			}
		}

		private static void OptionOrderAdded(OptionOrder order)
		{
			try
			{
				order.IsPublished = true;
				AddOptionOrder(order);
			}
			catch (Exception ex)
			{
				LogHelper.Error("添加委托缓存异常", ex);
			}
		}

		/// <summary>
		/// Under the shared lock, each non-empty cache is published bucket by bucket, then cleared,
		/// then summarised in one notice call.
		/// </summary>
		private static void CheckCacheExpire(object sender, EventArgs e)
		{
			lock (_lock)
			{
				if (_dictOrders.Count > 0)
				{
					List<StockOrder> orders = new List<StockOrder>();
					foreach (KeyValuePair<string, CacheResult<StockOrder>> item in _dictOrders)
					{
						IEnumerable<StockOrder> unpublished = item.Value.List.Where(p => !p.IsPublished);
						if (unpublished.Count() > 0)
						{
							orders.AddRange(unpublished);
						}
						ServiceProvider.GetEvent<StrategyOrdersAddedEvent>().Publish(item.Value);
					}
					_dictOrders.Clear();
					StockManager.PublishOrderNotices(orders);
				}
				if (_dictDeals.Count > 0)
				{
					List<StockDeal> deals = new List<StockDeal>();
					foreach (KeyValuePair<string, CacheResult<StockDeal>> item in _dictDeals)
					{
						deals.AddRange(item.Value.List);
						ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Publish(item.Value);
					}
					_dictDeals.Clear();
					StockManager.PublishDealNotices(deals);
					// The full stock deal list also goes out as StrategyDealsReceivedEvent, which
					// Init routes to TradeHelper.
					ServiceProvider.GetEvent<StrategyDealsReceivedEvent>().Publish(deals);
					if (CustomSetting.DealAlertTone)
					{
						WinUtils.Beep(255, 100);
					}
				}
				if (_dictOptionOrders.Count > 0)
				{
					List<OptionOrder> orders = new List<OptionOrder>();
					foreach (KeyValuePair<string, CacheResult<OptionOrder>> item in _dictOptionOrders)
					{
						IEnumerable<OptionOrder> unpublished = item.Value.List.Where(p => !p.IsPublished);
						if (unpublished.Count() > 0)
						{
							orders.AddRange(unpublished);
						}
						ServiceProvider.GetEvent<OptionOrdersAddedEvent>().Publish(item.Value);
					}
					_dictOptionOrders.Clear();
					StockManager.PublishOrderNotices(orders);
				}
				if (_dictOptionDeals.Count > 0)
				{
					List<OptionDeal> deals = new List<OptionDeal>();
					foreach (KeyValuePair<string, CacheResult<OptionDeal>> item in _dictOptionDeals)
					{
						deals.AddRange(item.Value.List);
						ServiceProvider.GetEvent<OptionDealsAddedEvent>().Publish(item.Value);
					}
					_dictOptionDeals.Clear();
					StockManager.PublishDealNotices(deals);
				}
				// The match lists are cleared only after more than 100 seconds without a new deal.
				// For example, if the last deal arrived at 10:00:00, the first flush after
				// 10:01:40 drops them.
				if ((DateTime.Now - _addedDate).TotalSeconds > 100d)
				{
					if (_dealList.Count > 0)
					{
						_dealList.Clear();
					}
					if (_optionDealsByOrder.Count > 0)
					{
						_optionDealsByOrder.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Flush period in seconds, used for the timer interval and for each bucket's Expired time.
		/// </summary>
		private static int _cacheSeconds = 1;

		/// <summary>
		/// Holds DateTime.MinValue until the first deal, so before then the 100-second test in
		/// CheckCacheExpire always passes.
		/// </summary>
		private static DateTime _addedDate;

		private static Timer _timer;

		/// <summary>
		/// Guards the four bucket dictionaries and _dealList between the Add methods and the timer
		/// flush.
		/// </summary>
		private static object _lock = new object();

		/// <summary>
		/// Buckets keyed by fund_strategy_trade; emptied on every flush.
		/// </summary>
		private static Dictionary<string, CacheResult<StockOrder>> _dictOrders = new Dictionary<string, CacheResult<StockOrder>>();

		private static Dictionary<string, CacheResult<StockDeal>> _dictDeals = new Dictionary<string, CacheResult<StockDeal>>();

		private static Dictionary<string, CacheResult<OptionOrder>> _dictOptionOrders = new Dictionary<string, CacheResult<OptionOrder>>();

		private static Dictionary<string, CacheResult<OptionDeal>> _dictOptionDeals = new Dictionary<string, CacheResult<OptionDeal>>();

		/// <summary>
		/// Stock deals kept for matching against orders that arrive later; cleared only by the
		/// quiet-period rule.
		/// </summary>
		private static List<StockDeal> _dealList = new List<StockDeal>();

		/// <summary>
		/// Option deals keyed by fund plus order id, kept for matching and cleared with _dealList.
		/// </summary>
		private static ConcurrentDictionary<string, OptionDeal> _optionDealsByOrder = new ConcurrentDictionary<string, OptionDeal>();

		/// <summary>
		/// Failed stock orders keyed by fund_InOrdersno. Nothing here removes entries, so each pair
		/// is reported once while the process runs.
		/// </summary>
		private static ConcurrentDictionary<string, StockOrder> _trashOrders = new ConcurrentDictionary<string, StockOrder>();
	}
}
