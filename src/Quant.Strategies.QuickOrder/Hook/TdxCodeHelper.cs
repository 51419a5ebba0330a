namespace Quant.Strategies.QuickOrder.Hook
{
    /// <summary>
    /// 跟随通达信：从它的窗口标题读出当前证券名称
    /// </summary>
    public static class TdxCodeHelper
    {
        /// <summary>
        /// 标题中最后一对方括号里、最后一个"-"之后的文字，如"通达信金融终端 - [分析图表-浦发银行]"为"浦发银行"；
        /// 没有方括号时取最后一个"-"之后的；没有通达信窗口时为空串
        /// </summary>
        public static string GetStockNameByTitle()
        {
            var window = NativeMethods.FindWindowByTitle("通达信");
            if (window == System.IntPtr.Zero)
            {
                return string.Empty;
            }
            var title = NativeMethods.GetText(window);
            var start = title.LastIndexOf('[');
            var end = title.LastIndexOf(']');
            if (start >= 0 && end > start)
            {
                title = title.Substring(start + 1, end - start - 1);
            }
            return title.Substring(title.LastIndexOf('-') + 1).Trim();
        }
    }
}
