using System;
using System.Linq;
using System.Threading;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Framework;
using Quant.Services;

namespace Quant.Example
{
	/// <summary>
	/// The back end as the client joins it: log in with the account in settings.json, connect the
	/// market server, subscribe the codes given (MARKET.CODE) and print each quote, order and deal
	/// as it arrives; with --order MARKET.CODE B|S PRICE QTY, place that order and print what comes back.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var login = AccountManager.Login(ProfileSetting.FundID, ProfileSetting.FundPassword);
			if (!login.IsSuccess || !ServerManager.ConnectMarketServer())
			{
				Console.WriteLine("登录或连接行情服务器失败：" + login.Error);
				return 1;
			}
			ServiceProvider.GetEvent<MarketDataChangedEvent>().Subscribe(p => Console.WriteLine("行情 {0}.{1} {2} 最新 {3} 昨收 {4} 成交量 {5}", p.Market, p.StockCode, p.StockName, p.NDealPrice, p.NPreClose, p.IVolume));
			ServiceProvider.GetEvent<StrategyOrdersAddedEvent>().Subscribe(p => p.List.ForEach(o => Console.WriteLine("委托 {0} {1} {2} {3}@{4} 已成交 {5}", o.Ordersno, o.StockCode, o.BsFlag, o.OrderQuantity, o.OrderPrice, o.MatchQuantity)));
			ServiceProvider.GetEvent<StrategyDealsAddedEvent>().Subscribe(p => p.List.ForEach(d => Console.WriteLine("成交 {0} {1} {2} {3}@{4}", d.Ordersno, d.StockCode, d.BsFlag, d.MatchQuantity, d.MatchPrice)));

			var order = Array.IndexOf(args, "--order");
			foreach (var code in args.Where((p, i) => order < 0 || i < order))
			{
				var stock = StockDictionary.GetStockItem(code);
				if (stock == null)
				{
					Console.WriteLine("没有证券 " + code);
					continue;
				}
				GlobalCache.MdApi.SubscribeByCode(stock.Market, stock.StockCode, 0, 4);
			}
			if (order >= 0)
			{
				var stock = StockDictionary.GetStockItem(args[order + 1]);
				var result = TradeHelper.OrderStock(AccountManager.Account.CreditFlag, stock.MarketID, stock.StockCode, args[order + 2], decimal.Parse(args[order + 3]), decimal.Parse(args[order + 4]), "0");
				Console.WriteLine(result.IsSuccess ? "下单成功" : "下单失败：" + result.Error);
			}
			Thread.Sleep(3000);
			return 0;
		}
	}
}
