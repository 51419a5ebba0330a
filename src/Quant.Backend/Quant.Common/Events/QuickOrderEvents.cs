using Microsoft.Practices.Prism.Events;
using Quant.Common.Models;

namespace Quant.Common.Events
{
	/// <summary>
	/// 下单快捷键改了（设置面板保存或重置后）
	/// </summary>
	public class OrderHotkeyChangedEvent : CompositePresentationEvent<object>
	{
	}

	/// <summary>
	/// 用户选了证券（键盘输入、持仓双击或跟随外部行情软件）
	/// </summary>
	public class UserKeyBoardEvent : CompositePresentationEvent<StockInfoItem>
	{
	}

	/// <summary>
	/// 资金账号的资金刷新了
	/// </summary>
	public class AccountFundRefreshEvent : CompositePresentationEvent<StockFund>
	{
	}
}
