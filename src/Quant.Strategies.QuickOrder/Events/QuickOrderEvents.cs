using System;
using Microsoft.Practices.Prism.Events;

namespace Quant.Strategies.QuickOrder.Events
{
    /// <summary>
    /// 快捷委托（金额）：Item1 类型 1 卖出、2 买入、3 融资买入、4 融券卖出，Item2 金额（万元）
    /// </summary>
    public class QucikAmountOrderEvent : CompositePresentationEvent<Tuple<int, decimal>>
    {
    }

    /// <summary>
    /// 快捷委托（数量）：Item1 类型同上，Item2 数量
    /// </summary>
    public class QucikQuantityOrderEvent : CompositePresentationEvent<Tuple<int, decimal>>
    {
    }

    /// <summary>
    /// 快捷金额改了：Item1 金额（万元），Item2 1 卖出、2 买入
    /// </summary>
    public class AmountEvent : CompositePresentationEvent<Tuple<decimal, int>>
    {
    }

    /// <summary>
    /// 快捷数量改了：Item1 数量，Item2 1 卖出、2 买入
    /// </summary>
    public class QuantityEvent : CompositePresentationEvent<Tuple<decimal, int>>
    {
    }
}
