/*
 * Turns option counter push messages into OptionOrder and OptionDeal objects. Every entry point
 * parses with MessageReader and maps fields through ReadOrder or ReadDeal, which never return
 * null. On a null reader or any exception they return a placeholder: an order flagged HasError, or
 * a deal with TradeNo -1. ProcessOptionMessage routes by nInterfaceNo and hands the results to
 * SipMessager's cache.
 */
using System;
using Quant.Common.Models;
using Quant.Core;

namespace Quant.Services
{
	public static class OptionManager
	{
		/// <summary>
		/// 期权委托（格式见 StockManager）；读不了时为 HasError 的委托
		/// </summary>
		public static OptionOrder GetOptionOrderMessage(string message)
		{
			OptionOrder order = ReadOrder(MessageReader.Parse(message));
			if (order.OptionName == null)
			{
				order.OptionName = order.OptionCode;
			}
			return order;
		}

		/// <summary>
		/// 期权成交；读不了时 TradeNo 为 -1
		/// </summary>
		public static OptionDeal GetOptionDealMessage(string message)
		{
			OptionDeal deal = ReadDeal(MessageReader.Parse(message));
			if (deal.OptionName == null)
			{
				deal.OptionName = deal.OptionCode;
			}
			return deal;
		}

		/// <summary>
		/// 期权柜台的推送（市场10 服务1，已去掉前4个字符）：与股票相同格式的JSON，nInterfaceNo 1、2 为委托，3 为成交，
		/// 缓存后随批量发布；code、name 为推送带的期权代码、名称，消息中没有时用它们
		/// </summary>
		public static void ProcessOptionMessage(string message, string code, string name)
		{
			MessageReader reader = MessageReader.Parse(message);
			// The interface number is compared as text; a numeric JSON 3 also reads as "3" because
			// GetString converts scalars.
			string interfaceNo = reader == null ? null : reader.GetString("nInterfaceNo");
			if (interfaceNo == "3")
			{
				OptionDeal deal = ReadDeal(reader);
				// Only the -1 sentinel from a failed parse is dropped; a missing nTradeno reads as
				// 0 and still passes.
				if (deal.TradeNo >= 0)
				{
					if (deal.OptionCode == null)
					{
						deal.OptionCode = code;
					}
					if (deal.OptionName == null)
					{
						deal.OptionName = name != null ? name : deal.OptionCode;
					}
					SipMessager.AddOptionDeal(deal);
				}
			}
			else if (interfaceNo == "1" || interfaceNo == "2")
			{
				OptionOrder order = ReadOrder(reader);
				// The code is filled before the name, so the name fallback can use the pushed code
				// when neither the message nor the push carries a name.
				if (order.OptionCode == null)
				{
					order.OptionCode = code;
				}
				if (order.OptionName == null)
				{
					order.OptionName = name != null ? name : order.OptionCode;
				}
				// Orders are cached even when HasError is set, so rejected and unreadable orders
				// are published too.
				SipMessager.AddOptionOrder(order);
			}
		}

		private static OptionOrder ReadOrder(MessageReader r)
		{
			try
			{
				if (r != null)
				{
					OptionOrder order = new OptionOrder
					{
						FundID = r.GetString("strFundid"),
						StrategyNo = r.GetInt("nStrategyno"),
						TradeNo = r.GetInt("nTradeno"),
						OrderID = r.GetString("strOrderid"),
						OptionCode = r.GetString("strOptCode"),
						OptionName = r.GetString("strOptName"),
						StockBusiness = r.GetString("strStkbiz"),
						IsWithdraw = r.GetInt("nWithdraw") == 1,
						OrderPrice = r.GetDecimal("dOrderPrice"),
						OrderQuantity = r.GetDecimal("nOrderQty"),
						Error = r.GetString("strErrMsg"),
						HasError = r.GetInt("nErrorCode") != 0 || r.GetInt("nMsgType") == 2,
						CreatedOn = r.GetDate("strOrderTime")
					};
					// An error flagged without any text gets the default reject label.
					if (order.HasError && string.IsNullOrEmpty(order.Error))
					{
						order.Error = "废单";
					}
					return order;
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析期权委托失败", ex);
			}
			// Reached on a null reader or after a logged exception; CreatedOn uses the current
			// time because no message time was read.
			return new OptionOrder { HasError = true, Error = "无法解析期权委托回报", CreatedOn = StockHelper.Now };
		}

		private static OptionDeal ReadDeal(MessageReader r)
		{
			try
			{
				if (r != null)
				{
					return new OptionDeal
					{
						FundID = r.GetString("strFundid"),
						StrategyNo = r.GetInt("nStrategyno"),
						TradeNo = r.GetInt("nTradeno"),
						OrderID = r.GetString("strOrderid"),
						MatchNo = r.GetString("strMatchno"),
						OptionCode = r.GetString("strOptCode"),
						OptionName = r.GetString("strOptName"),
						StockBusiness = r.GetString("strStkbiz"),
						MatchPrice = r.GetDecimal("dMatchPrice"),
						MatchQuantity = r.GetDecimal("nMatchQty"),
						MatchAmount = r.GetDecimal("dMatchAmt"),
						MatchTime = r.GetDate("strMatchTime")
					};
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("解析期权成交失败", ex);
			}
			return new OptionDeal { TradeNo = -1 };
		}
	}
}
