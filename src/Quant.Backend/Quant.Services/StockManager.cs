/*
 * Turns the text of trading push messages into order, deal, report and notice models, and
 * publishes user notices. The order, batch, deal and cancel parsers catch failures, log them and
 * return a marked fallback object. GetLatestNotice returns null, and every other parser calls
 * Read, which throws FormatException on an unreadable message. ReadOrder is shared by the single
 * and batch order paths and records each order in GlobalCache. Notices pass through
 * PublishNotices, which collapses a large batch into one summary, then through PublishNotice to
 * NoticeAddedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core;
using Quant.Framework;

namespace Quant.Services
{
	// 交易推送（行情推送 市场0：服务1 为JSON；服务2 为算法消息，同样的键，也可为 key=value;key=value，带 strategytype）。例：
	// {"nInterfaceNo":3,"strMsg":"{\"nCounterType\":1,\"strStrategyType\":\"Strategy\",\"strFundid\":\"100001\",\"nStrategyno\":7,\"nTradeno\":12,…}"}
	// 外层：nInterfaceNo 1 下单、2 委托回报、3 成交、5 撤单、7-1 交易消息、7-2 当日买卖量、101/201 动态、203 流水、9669 风控参数；
	//   MessageType 4 公告、5 交易信号、6 审批（信号、审批的整条消息即 TradeSignalParam / StrategyApproveParam 的JSON）；
	//   接口2 须带 nMsgType（1 受理、2 废单）或明文的 strBatchno（批量委托，strMsg 为数组；整批失败时外层 nErrorCode 非0、strErrMsg）。
	// strMsg：明细，转义的JSON字符串；键先在其中找，再在外层找。nCounterType、strStrategyType（名称或数值）放在前面，不做最后一个键；
	//   203 的 nStrategyno 须是明细的最后一个键。nCounterType：接口1 为2、接口2/3 为23 是期权，18 是批量委托。
	//   含 strStkCode0 或 objPremiumInfo 的消息按 ETF套利处理（ETF 腿的键带后缀0）。
	// 委托键：strFundid strCustid nStrategyno nTradeno strOrdersno（"0" 未受理）strInOrdersno strMarket（1 沪、2 深）strStkCode strStkName
	//   strBsflag（B、S）strCreditType（0、1、2）dOrderPrice nOrderQty strOrderTime nErrorCode strErrMsg；成交另有 strMatchno
	//   nMatchType（0 成交、1 撤单、2 部撤）dMatchPrice nMatchQty dMatchAmt strMatchTime；撤单 strOrdersno nErrorCode strErrMsg strTime；
	//   期权 strOrderid strOptCode strOptName strStkbiz nWithdraw；其余消息的键见下面各方法。时间为 yyyy-MM-dd HH:mm:ss。
	public static partial class StockManager
	{
		/// <summary>
		/// 一次回报中超过这个笔数时只发一条汇总提醒
		/// </summary>
		private const int NoticeLimit = 5;

		/// <summary>
		/// 委托（接口1、2）；读不了时为 HasError 的委托
		/// </summary>
		public static StockOrder GetStockOrder(string message)
		{
			try
			{
				// A null reader falls through to the HasError fallback below, as does any
				// exception.
				MessageReader reader = MessageReader.Parse(message);
				if (reader != null)
				{
					return ReadOrder(reader);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析委托回报失败", ex);
			}
			// Ordersno "0" marks this fallback as unaccepted, and it has no InOrdersno. So the
			// list merge in StockHelper cannot match it to an existing row.
			return new StockOrder { Ordersno = "0", HasError = true, Error = "无法解析委托回报", CreatedOn = StockHelper.Now };
		}

		/// <summary>
		/// 批量委托回报（接口2，strMsg 为数组）；读不了、整批失败或没有委托时 IsSuccess 为 false
		/// </summary>
		public static DataListResult<StockOrder> GetStockOrders(string message)
		{
			// Result starts as an empty collection so the failure paths still return a non-null
			// list.
			DataListResult<StockOrder> result = new DataListResult<StockOrder> { Result = new ObservableCollection<StockOrder>() };
			try
			{
				MessageReader reader = MessageReader.Parse(message);
				List<MessageReader> items = reader == null ? new List<MessageReader>() : reader.GetItems();
				// A non-zero outer error code is checked first, so a failed batch reports
				// strErrMsg even when items are present. An unreadable message has no reader and
				// no items, so it lands in the second branch.
				if (reader != null && reader.GetInt("nErrorCode") != 0)
				{
					result.Error = reader.GetString("strErrMsg", "批量委托失败");
				}
				else if (items.Count == 0)
				{
					result.Error = "无法解析委托回报";
				}
				else
				{
					// ReadOrder runs for each item while the collection is built, so every order
					// in the batch is recorded in GlobalCache.
					result.Result = new ObservableCollection<StockOrder>(items.Select(ReadOrder));
					result.IsSuccess = true;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析委托回报失败", ex);
				result.Error = "无法解析委托回报";
			}
			return result;
		}

		/// <summary>
		/// 成交（接口3）；读不了时 TradeNo 为 -1，没有 nTradeno 时为 0
		/// </summary>
		public static StockDeal GetStockDeal(string message)
		{
			try
			{
				MessageReader r = MessageReader.Parse(message);
				if (r != null)
				{
					// StockName falls back to the stock code, and CreditType to "0", when the key
					// is absent.
					StockDeal deal = new StockDeal
					{
						FundID = r.GetString("strFundid"),
						StrategyNo = r.GetInt("nStrategyno"),
						TradeNo = r.GetInt("nTradeno"),
						Ordersno = r.GetString("strOrdersno"),
						MatchNo = r.GetString("strMatchno"),
						MatchType = (MatchType)r.GetInt("nMatchType"),
						Market = r.GetString("strMarket"),
						StockCode = r.GetString("strStkCode"),
						StockName = r.GetString("strStkName", r.GetString("strStkCode")),
						BsFlag = r.GetString("strBsflag"),
						CreditType = r.GetString("strCreditType", "0"),
						OrderPrice = r.GetDecimal("dOrderPrice"),
						MatchPrice = r.GetDecimal("dMatchPrice"),
						MatchQuantity = r.GetDecimal("nMatchQty"),
						MatchAmount = r.GetDecimal("dMatchAmt"),
						MatchTime = r.GetDate("strMatchTime")
					};
					// Only plain fills get a computed amount; for example, price 10.5 × quantity
					// 200 gives 2100. Cancel records keep the zero they arrived with.
					if (deal.MatchAmount == decimal.Zero && deal.MatchType == MatchType.CJ)
					{
						deal.MatchAmount = deal.MatchPrice * deal.MatchQuantity;
					}
					return deal;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析成交回报失败", ex);
			}
			return new StockDeal { TradeNo = -1 };
		}

		/// <summary>
		/// 撤单回报（接口5）：FundID、CustID、Ordersno 和错误；读不了时为 HasError
		/// </summary>
		public static StockOrder GetCancelOrder(string message)
		{
			try
			{
				MessageReader r = MessageReader.Parse(message);
				if (r != null)
				{
					StockOrder order = new StockOrder
					{
						FundID = r.GetString("strFundid"),
						CustID = r.GetString("strCustid"),
						Ordersno = r.GetString("strOrdersno"),
						Error = r.GetString("strErrMsg"),
						HasError = r.GetInt("nErrorCode") != 0,
						CreatedOn = Date(r, "strTime")
					};
					// An error code without a message gets text built from the code, so in this
					// method HasError always comes with a non-empty Error.
					if (order.HasError && string.IsNullOrEmpty(order.Error))
					{
						order.Error = "错误代码" + r.GetString("nErrorCode");
					}
					return order;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析撤单回报失败", ex);
			}
			return new StockOrder { HasError = true, Error = "无法解析撤单回报", CreatedOn = StockHelper.Now };
		}

		/// <summary>
		/// 交易消息（接口 7-1）：strFundid strContent strTime
		/// </summary>
		public static TradingMessage GetTradingMessage(string message)
		{
			// Read throws on an unreadable message instead of returning a default model.
			MessageReader r = Read(message);
			return new TradingMessage { FundID = r.GetString("strFundid"), Content = r.GetString("strContent"), CreatedOn = Date(r, "strTime") };
		}

		/// <summary>
		/// 当日买卖数量（接口 7-2）：strFundid strMarket strStkCode nBuyQty nSellQty
		/// </summary>
		public static TodayVolumeMessage GetTodayVolumeMessage(string message)
		{
			MessageReader r = Read(message);
			return new TodayVolumeMessage
			{
				FundID = r.GetString("strFundid"),
				Market = r.GetString("strMarket"),
				StockCode = r.GetString("strStkCode"),
				BuyQuantity = r.GetDecimal("nBuyQty"),
				SellQuantity = r.GetDecimal("nSellQty")
			};
		}

		/// <summary>
		/// 策略动态：nStatus dProgress nMatchQty dMatchAmt strContent strTime
		/// </summary>
		public static DynamicReport GetDynamicReport(string message)
		{
			MessageReader r = Read(message);
			return new DynamicReport
			{
				FundID = r.GetString("strFundid"),
				StrategyNo = r.GetInt("nStrategyno"),
				TradeNo = r.GetInt("nTradeno"),
				Status = r.GetInt("nStatus"),
				Progress = r.GetDecimal("dProgress"),
				MatchQuantity = r.GetDecimal("nMatchQty"),
				MatchAmount = r.GetDecimal("dMatchAmt"),
				Content = r.GetString("strContent"),
				UpdatedOn = Date(r, "strTime")
			};
		}

		/// <summary>
		/// ETF套利的下单回报：证券取 ETF 腿（strStkCode0、strMarket0），没有时取 strStkCode、strMarket
		/// </summary>
		public static WapOrderReport GetETFOrderReport(string message)
		{
			return ReadWapOrderReport(Read(message), "0");
		}

		/// <summary>
		/// 程序化交易的下单回报：strMarket strStkCode strBsflag nOrderQty nMatchQty dMatchAmt nStatus strTime
		/// </summary>
		public static WapOrderReport GetWapOrderReport(string message)
		{
			// With an empty leg, Leg reads the plain key and falls back to the same key, so only
			// strMarket and strStkCode are used.
			return ReadWapOrderReport(Read(message), "");
		}

		/// <summary>
		/// 程序化交易流水：strContent strTime
		/// </summary>
		public static ProceduralRecord GetProceduralRecord(string message)
		{
			MessageReader r = Read(message);
			return new ProceduralRecord
			{
				FundID = r.GetString("strFundid"),
				StrategyNo = r.GetInt("nStrategyno"),
				TradeNo = r.GetInt("nTradeno"),
				Content = r.GetString("strContent"),
				CreatedOn = Date(r, "strTime")
			};
		}

		/// <summary>
		/// 固收理财流水：strExecuteUnit（A、B1、B2、C）strMarket strStkCode strBsflag strCreditType dMatchAmt strContent strTime
		/// </summary>
		public static FixedFinanceRecord GetFixedFinanceRecord(string message)
		{
			return ReadFinanceRecord(Read(message), "");
		}

		/// <summary>
		/// 自动ETF申赎流水（策略 10035、10037 的 203 消息）：ETF 腿 strMarket0 strStkCode0 dMatchAmt0，执行单元为 ETF
		/// </summary>
		public static FixedFinanceRecord GetAutoETFTradeRecord(string message)
		{
			FixedFinanceRecord record = ReadFinanceRecord(Read(message), "0");
			// Whatever strExecuteUnit the message carried is overwritten after parsing.
			record.ExecuteUnit = "ETF";
			return record;
		}

		/// <summary>
		/// ETF套利行情：ETF 腿 strMarket0 strStkCode0，objPremiumInfo（对象或转义的JSON）中 dPrice dIopv dPremiumRate dDiscountRate
		/// </summary>
		public static ETFMarketItem GetETFArbitrageMarket(string message)
		{
			MessageReader r = Read(message);
			// Without objPremiumInfo, the price and rate fields are read from the message itself.
			MessageReader premium = r.GetObject("objPremiumInfo");
			if (premium == null)
			{
				premium = r;
			}
			return new ETFMarketItem
			{
				StrategyNo = r.GetInt("nStrategyno"),
				Market = Leg(r, "strMarket", "0"),
				StockCode = Leg(r, "strStkCode", "0"),
				Price = premium.GetDecimal("dPrice"),
				Iopv = premium.GetDecimal("dIopv"),
				PremiumRate = premium.GetDecimal("dPremiumRate"),
				DiscountRate = premium.GetDecimal("dDiscountRate"),
				UpdatedOn = Date(r, "strTime")
			};
		}

		/// <summary>
		/// 风控参数（接口 9669）：nRiskType（0 模块、1 策略）nStatus（1 已改变）strModuleName strStrategyName
		/// </summary>
		public static RiskParameter GetRiskParameter(string message)
		{
			MessageReader r = Read(message);
			return new RiskParameter
			{
				RiskType = (RiskType)r.GetInt("nRiskType"),
				Status = (RiskStatus)r.GetInt("nStatus"),
				ModuleName = r.GetString("strModuleName"),
				StrategyName = r.GetString("strStrategyName")
			};
		}

		/// <summary>
		/// 公告（MessageType 4）：strTitle strContent strTime；读不了时为 null
		/// </summary>
		public static Notice GetLatestNotice(string message)
		{
			// Unlike Read, an unreadable notice yields null rather than an exception.
			MessageReader r = MessageReader.Parse(message);
			if (r == null)
			{
				return null;
			}
			return new Notice { Title = r.GetString("strTitle"), Content = r.GetString("strContent"), PublishDate = Date(r, "strTime") };
		}

		public static void PublishNotice(Notice notice)
		{
			// Every notice, single or summary, ends up published through NoticeAddedEvent here.
			ServiceProvider.GetEvent<NoticeAddedEvent>().Publish(notice);
		}

		/// <summary>
		/// 以交易提醒发布一段文字，没有时间时用当前时间
		/// </summary>
		public static void PublishNotice(string content, DateTime? date)
		{
			// Null or empty content is dropped without publishing.
			if (string.IsNullOrEmpty(content))
			{
				return;
			}
			// A null date and DateTime.MinValue, the value Date also treats as no time, both
			// become the current time.
			DateTime publishDate = date.HasValue && date.Value != DateTime.MinValue ? date.Value : StockHelper.Now;
			PublishNotice(new Notice { Title = LocaleHelper.GetString("LNoticeTitle"), Content = content, PublishDate = publishDate });
		}

		public static void PublishOrderNotices(List<StockOrder> orders)
		{
			// Stock orders show the price to three decimals and the quantity in shares. The option
			// overload uses four decimals and contracts.
			PublishNotices(orders.Select(p => LocaleHelper.GetString("LOrderNotice", StockHelper.GetTradeType(p.BsFlag, "", p.CreditType), p.StockName,
				Quantity(p.OrderQuantity, "股"), StockHelper.GetPrice(p.OrderPrice, 3), p.Ordersno)).ToList(), "LOrderNoticeSummary");
		}

		public static void PublishOrderNotices(List<OptionOrder> orders)
		{
			PublishNotices(orders.Select(p => LocaleHelper.GetString("LOrderNotice", OptionTradeType(p.StockBusiness, p.IsWithdraw), p.OptionName,
				Quantity(p.OrderQuantity, "张"), StockHelper.GetPrice(p.OrderPrice, 4), p.OrderID)).ToList(), "LOrderNoticeSummary");
		}

		public static void PublishDealNotices(List<StockDeal> deals)
		{
			// Plain fills show price and amount. Cancel and partial-cancel records use the cancel
			// text with quantity only.
			PublishNotices(deals.Select(p => p.MatchType == MatchType.CJ
				? LocaleHelper.GetString("LDealNotice", StockHelper.GetTradeType(p.BsFlag, "", p.CreditType), p.StockName, Quantity(p.MatchQuantity, "股"), StockHelper.GetPrice(p.MatchPrice, 3), StockHelper.GetPrice(p.MatchAmount, 2))
				: LocaleHelper.GetString("LCancelDealNotice", StockHelper.GetTradeType(p.BsFlag, "", p.CreditType), p.StockName, Quantity(p.MatchQuantity, "股"))).ToList(), "LDealNoticeSummary");
		}

		public static void PublishDealNotices(List<OptionDeal> deals)
		{
			PublishNotices(deals.Select(p => LocaleHelper.GetString("LDealNotice", OptionTradeType(p.StockBusiness, false), p.OptionName,
				Quantity(p.MatchQuantity, "张"), StockHelper.GetPrice(p.MatchPrice, 4), StockHelper.GetPrice(p.MatchAmount, 2))).ToList(), "LDealNoticeSummary");
		}

		private static void PublishNotices(List<string> texts, string summaryKey)
		{
			// With NoticeLimit at 5, six texts produce one summary carrying the count, while five
			// produce five separate notices. An empty list publishes nothing.
			if (texts.Count > NoticeLimit)
			{
				PublishNotice(LocaleHelper.GetString(summaryKey, texts.Count), null);
				return;
			}
			foreach (string text in texts)
			{
				PublishNotice(text, null);
			}
		}

		private static StockOrder ReadOrder(MessageReader r)
		{
			// Parses one order from a whole message or from one batch item. Ordersno defaults to
			// "0", so a report without a number counts as unaccepted.
			StockOrder order = new StockOrder
			{
				FundID = r.GetString("strFundid"),
				CustID = r.GetString("strCustid"),
				StrategyNo = r.GetInt("nStrategyno"),
				TradeNo = r.GetInt("nTradeno"),
				BatchNo = r.GetString("strBatchno"),
				Ordersno = r.GetString("strOrdersno", "0"),
				InOrdersno = r.GetString("strInOrdersno"),
				Market = r.GetString("strMarket"),
				StockCode = r.GetString("strStkCode"),
				StockName = r.GetString("strStkName", r.GetString("strStkCode")),
				BsFlag = r.GetString("strBsflag"),
				CreditType = r.GetString("strCreditType", "0"),
				OrderPrice = r.GetDecimal("dOrderPrice"),
				OrderQuantity = r.GetDecimal("nOrderQty"),
				IsTrash = r.GetInt("nMsgType") == 2,
				Error = r.GetString("strErrMsg"),
				CreatedOn = r.GetDate("strOrderTime")
			};
			// nMsgType 2 marks a discarded order, which counts as an error even when nErrorCode is
			// 0.
			order.HasError = order.IsTrash || r.GetInt("nErrorCode") != 0;
			if (order.HasError && string.IsNullOrEmpty(order.Error))
			{
				order.Error = order.IsTrash ? "废单" : "错误代码" + r.GetString("nErrorCode");
			}
			// Every order read here, including failed and discarded ones, is passed to
			// GlobalCache.RecordOrder before it is returned.
			GlobalCache.RecordOrder(order);
			return order;
		}

		private static WapOrderReport ReadWapOrderReport(MessageReader r, string leg)
		{
			return new WapOrderReport
			{
				FundID = r.GetString("strFundid"),
				StrategyNo = r.GetInt("nStrategyno"),
				TradeNo = r.GetInt("nTradeno"),
				Market = Leg(r, "strMarket", leg),
				StockCode = Leg(r, "strStkCode", leg),
				BsFlag = r.GetString("strBsflag"),
				OrderQuantity = r.GetDecimal("nOrderQty"),
				MatchQuantity = r.GetDecimal("nMatchQty"),
				MatchAmount = r.GetDecimal("dMatchAmt"),
				Status = r.GetInt("nStatus"),
				CreatedOn = Date(r, "strTime")
			};
		}

		private static FixedFinanceRecord ReadFinanceRecord(MessageReader r, string leg)
		{
			return new FixedFinanceRecord
			{
				FundID = r.GetString("strFundid"),
				StrategyNo = r.GetInt("nStrategyno"),
				TradeNo = r.GetInt("nTradeno"),
				ExecuteUnit = r.GetString("strExecuteUnit"),
				Market = Leg(r, "strMarket", leg),
				StockCode = Leg(r, "strStkCode", leg),
				BsFlag = r.GetString("strBsflag"),
				CreditType = r.GetString("strCreditType", "0"),
				MatchTypeText = StockHelper.GetTradeType(r.GetString("strBsflag"), "", r.GetString("strCreditType", "0")),
				MatchAmount = r.GetString("dMatchAmt" + leg) != null ? r.GetDecimal("dMatchAmt" + leg) : r.GetDecimal("dMatchAmt"),
				Content = r.GetString("strContent"),
				CreatedOn = Date(r, "strTime")
			};
		}

		/// <summary>
		/// 读消息，读不了时抛出，由 SipMessager 记日志，不发布
		/// </summary>
		private static MessageReader Read(string message)
		{
			MessageReader reader = MessageReader.Parse(message);
			if (reader == null)
			{
				throw new FormatException("无法解析消息");
			}
			return reader;
		}

		private static string Leg(MessageReader r, string key, string leg)
		{
			// Example: key strStkCode with leg "0" reads strStkCode0, falling back to strStkCode
			// when that is absent.
			return r.GetString(key + leg, r.GetString(key));
		}

		private static DateTime Date(MessageReader r, string key)
		{
			DateTime date = r.GetDate(key);
			// DateTime.MinValue from GetDate is taken as no time and replaced by the current time.
			// ReadOrder and GetStockDeal call GetDate directly and keep it.
			return date == DateTime.MinValue ? StockHelper.Now : date;
		}

		private static string Quantity(decimal quantity, string unit)
		{
			// The format 0.## drops trailing zeros: 300 gives "300", 1.5 gives "1.5", and 1.234
			// gives "1.23".
			return quantity.ToString("0.##") + unit;
		}

		private static string OptionTradeType(string business, bool isWithdraw)
		{
			// Seeding a non-covered value means only the two covered codes add the covered prefix.
			// For example, CVO gives the prefix plus the sell-to-open text, while OPS gives the
			// sell-to-open text alone.
			string coveredText = "非备兑";
			string tradeType = StockHelper.GetOptionTradeType(business, isWithdraw, ref coveredText);
			return coveredText == "备兑" ? coveredText + tradeType : tradeType;
		}
	}
}
