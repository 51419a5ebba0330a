/*
 * Startup order: capture the UI SynchronizationContext, log in (a failure shows the error and
 * shuts down), and connect to the market server (a failure only warns). Futures connect only when
 * servers are configured, and instruments load only when that connection succeeds. The window and
 * tabs are built last.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.ViewModels;
using Quant.Framework;
using Quant.Futures;
using Quant.Services;
using Quant.Strategies.FinanceTrade.Views;
using Quant.Strategies.QuickOrder.Views;

namespace Quant.Client
{
	/// <summary>
	/// 程序入口：按设置登录资金账号，连接行情服务器（加载证券字典）和期货服务器（加载期货合约），打开快速下单和融易点两个标签页，主窗口关闭时关闭它们
	/// </summary>
	public partial class App : Application
	{
		private void OnStartup(object sender, StartupEventArgs e)
		{
			// Captured on the startup thread before any service call.
			StockHelper.UIContext = SynchronizationContext.Current;
			var login = AccountManager.Login(ProfileSetting.FundID, ProfileSetting.FundPassword);
			if (!login.IsSuccess)
			{
				MessageBox.Show(login.Error, "登录失败");
				// Shutdown does not leave this method, so the return stops the UI from being
				// built.
				Shutdown();
				return;
			}
			if (!ServerManager.ConnectMarketServer())
			{
				MessageBox.Show("连接行情服务器失败", "提示");
			}
			// With no futures servers configured, the && skips TryFuturesServer entirely.
			if (ProfileSetting.FuturesServers.Count > 0 && FuturesManager.TryFuturesServer(ProfileSetting.FuturesUser, ProfileSetting.FuturesSecret).IsSuccess)
			{
				FuturesDictionary.InitFuturesInstruments();
			}
			var tabs = new TabControl();
			tabs.Items.Add(new TabItem { Header = "快速下单", Content = TabViewModel.Open(new TabModel { Name = "QuickOrder" }, () => new QuickOrderView()) });
			// The strategy number from the settings reaches the view model through this TabModel.
			tabs.Items.Add(new TabItem { Header = "融易点", Content = TabViewModel.Open(new TabModel { Name = "FinanceTrade", StrategyNo = ProfileSetting.FinanceTradeStrategyNo }, () => new StrategyView()) });
			MainWindow = new Window { Title = "Quant " + AccountManager.Account.FundID, Width = 1200, Height = 800, Content = tabs };
			// 主窗口关闭时关闭所有标签页（""），各页退订并停止计时器
			MainWindow.Closed += (s, a) => ServiceProvider.GetEvent<StrategyTabClosedEvent>().Publish("");
			MainWindow.Show();
		}
	}
}
