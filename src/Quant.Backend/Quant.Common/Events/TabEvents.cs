using Microsoft.Practices.Prism.Events;

namespace Quant.Common.Events
{
	/// <summary>
	/// 策略标签页关闭：参数为标签页名（TabModel.Name），空串为关闭全部标签页
	/// </summary>
	public class StrategyTabClosedEvent : CompositePresentationEvent<string>
	{
	}
}
