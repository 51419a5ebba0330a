/*
 * Places and cancels stock orders. OrderStock builds the StockOrder up front, with Ordersno "0"
 * and a fresh internal number, and then fills in server fields from the first reply row. Any
 * failure (the local credit check, an empty reply or an exception) marks that same object as error
 * and trash. When isPublish is set, the object is still recorded and published. BatchOrderStock
 * calls OrderStock once per chunk of at most MaxOrderQuantity, and CancelOrder calls 330302 once
 * per order. Both gather orders and messages in a TradeResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Core;
using Quant.Framework;

namespace Quant.Services
{
	// 股票委托、撤单（功能号 330301 委托、330302 撤单）
	public static partial class TradeHelper
	{
		/// <summary>
		/// 单笔最大委托数量，超过时须拆单
		/// </summary>
		public const decimal MaxOrderQuantity = 1000000;

		/// <summary>
		/// 内部委托号：本程序下的每笔委托一个，回报（含废单）以它对应
		/// </summary>
		private static int _inOrdersno = (int)(DateTime.Now.TimeOfDay.TotalSeconds * 1000) % 100000000;

		/// <summary>
		/// 限价委托：fundID 为空时用当前账号；受理或被拒的委托都以 StrategyOrderAddedEvent 发布（isPublish 为 false 时不发布），
		/// 受理的记入 GlobalCache；被拒时 Error 为柜台的错误，Result 为废单
		/// </summary>
		/// <param name="creditFlag">账户的信用标志，普通账户（"0"）不能做信用交易</param>
		/// <param name="creditType">0 普通；1 融资买入、卖券还款；2 融券卖出、买券还券</param>
		/// <param name="priceType">0 限价</param>
		/// <param name="remark">备注，随委托保存</param>
		public static GenericResult<StockOrder> OrderStock(string creditFlag, string marketID, string stockCode, string bsFlag, decimal price, decimal quantity,
			string creditType, string fundID = "", int strategyNo = 0, int tradeNo = 0, bool isPublish = true, int priceType = 0, string remark = "")
		{
			GenericResult<StockOrder> result = new GenericResult<StockOrder>();
			StockInfoItem stock = StockDictionary.GetStockByCode(stockCode, marketID);
			// Ordersno "0" means not yet accepted, and CancelOrder refuses such orders.
			// Interlocked.Increment gives concurrent calls distinct internal numbers. StockName
			// falls back to the code when the dictionary has no name.
			StockOrder order = new StockOrder
			{
				FundID = string.IsNullOrEmpty(fundID) ? AccountManager.Account.FundID : fundID, StrategyNo = strategyNo, TradeNo = tradeNo, Ordersno = "0",
				InOrdersno = Interlocked.Increment(ref _inOrdersno).ToString(), Market = marketID, StockCode = stockCode,
				StockName = stock != null && stock.StockName != null ? stock.StockName : stockCode, BsFlag = bsFlag,
				CreditType = string.IsNullOrEmpty(creditType) ? "0" : creditType, OrderPrice = price, OrderQuantity = quantity, CreatedOn = StockHelper.Now
			};
			// The order is attached before trading, so even a rejected call returns it.
			result.Result = order;
			try
			{
				// Only credit flag "1" allows a credit type other than "0". For example,
				// creditType "1" with flag "0" is rejected here without calling the server.
				if (order.CreditType != "0" && creditFlag != "1")
				{
					result.Error = "普通账户不能进行融资融券交易";
				}
				else
				{
					// Commas and colons in the remark become spaces because they separate keys and
					// values; a null remark is sent empty.
					DataResult data = StockApi.DoTrade("330301", string.Format("fundid:{0},market:{1},stkcode:{2},bsflag:{3},credittype:{4},price:{5},qty:{6},pricetype:{7},strategyno:{8},tradeno:{9},inordersno:{10},remark:{11}",
						order.FundID, marketID, stockCode, bsFlag, order.CreditType, price, quantity, priceType, strategyNo, tradeNo, order.InOrdersno, (remark == null ? "" : remark).Replace(",", " ").Replace(":", " ")));
					// Success needs both a successful call and at least one row. An empty table
					// falls back to a default message when the server gave none.
					DataTable table = data.IsSuccess ? StockApi.GetDataTableFromResult(data.Result) : null;
					if (table != null && table.Rows.Count > 0)
					{
						order.Ordersno = table.Rows[0]["ordersno"].ToString();
						order.CustID = table.Rows[0]["custid"].ToString();
						order.StockName = table.Rows[0]["stkname"].ToString();
						// The server's order time replaces the local CreatedOn, or becomes the
						// current time if it cannot be parsed.
						order.CreatedOn = StrategyManager.ParseTradeTime(table.Rows[0]["ordertime"]);
						result.IsSuccess = true;
					}
					else
					{
						result.Error = string.IsNullOrEmpty(data.Error) ? "委托失败" : data.Error;
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("委托异常", ex);
				result.Error = ex.Message;
			}
			if (!result.IsSuccess)
			{
				// A rejected order gets both HasError and IsTrash set, with the same message as
				// the result.
				order.HasError = order.IsTrash = true;
				order.Error = result.Error;
			}
			// With isPublish set, accepted and rejected orders alike are recorded and published.
			// With it false, neither happens.
			if (isPublish)
			{
				GlobalCache.RecordOrder(order);
				ServiceProvider.GetEvent<StrategyOrderAddedEvent>().Publish(order);
			}
			return result;
		}

		/// <summary>
		/// 批量委托：每行按其价格、数量委托；split 为 true 时超过单笔最大数量的拆成多笔（每笔至多 MaxOrderQuantity），
		/// 否则该行不委托并记错误
		/// </summary>
		public static TradeResult BatchOrderStock(string fundID, int strategyNo, int tradeNo, IEnumerable<StrategyStockParameter> parameters, int priceType, bool split)
		{
			TradeResult result = new TradeResult();
			// ToList enumerates the input once, before any orders are placed.
			foreach (StrategyStockParameter p in parameters.ToList())
			{
				// A missing PriceSource sends price 0.
				decimal total = p.OrderQuantity, price = p.PriceSource == null ? 0 : p.PriceSource.Price;
				// Without split, an oversize line is skipped whole and gets one error.
				if (total > MaxOrderQuantity && !split)
				{
					result.Errors.Add(string.Format("{0}：委托数量不能超过{1:N0}", p.StockName, MaxOrderQuantity));
					continue;
				}
				// For example, 2,500,000 split gives three calls: 1,000,000, 1,000,000 and
				// 500,000. A failed chunk adds an error but does not stop the rest. A quantity of
				// 0 or below places nothing and records no error.
				while (total > 0)
				{
					decimal quantity = Math.Min(total, MaxOrderQuantity);
					total -= quantity;
					// The credit flag is the line's TradeType, or else the account's. The fund ID
					// is the line's, or else the batch's (OrderStock then falls back to the
					// account's). Every chunk is published.
					GenericResult<StockOrder> orderResult = OrderStock(p.TradeType != null ? p.TradeType : AccountManager.Account.CreditFlag, p.MarketID, p.StockCode, p.BsFlag, price, quantity, p.CreditType,
						string.IsNullOrEmpty(p.FundID) ? fundID : p.FundID, strategyNo, tradeNo, true, priceType);
					if (orderResult.IsSuccess)
					{
						result.Orders.Add(orderResult.Result);
					}
					else
					{
						result.Errors.Add(string.Format("{0}：{1}", p.StockName != null ? p.StockName : p.StockCode, orderResult.Error));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 撤单：逐笔撤，每笔失败记一条错误；撤单结果由撤单回报、撤单成交推送
		/// </summary>
		public static TradeResult CancelOrder(IEnumerable<StockOrder> orders)
		{
			TradeResult result = new TradeResult();
			foreach (StockOrder order in orders.ToList())
			{
				string error = null;
				try
				{
					// An order with no server number is refused locally, and the server is not
					// called.
					if (string.IsNullOrEmpty(order.Ordersno) || order.Ordersno == "0")
					{
						error = "委托未受理，不能撤单";
					}
					else
					{
						DataResult data = StockApi.DoTrade("330302", string.Format("fundid:{0},ordersno:{1}",
							string.IsNullOrEmpty(order.FundID) ? AccountManager.Account.FundID : order.FundID, order.Ordersno));
						// A null error only means the request was taken.
						error = data.IsSuccess ? null : data.Error;
					}
				}
				catch (Exception ex)
				{
					LogHelper.Error("撤单异常", ex);
					error = ex.Message;
				}
				if (error != null)
				{
					result.Errors.Add(string.Format("{0}（{1}）：{2}", order.StockName != null ? order.StockName : order.StockCode, order.Ordersno, error));
				}
			}
			return result;
		}
	}
}
