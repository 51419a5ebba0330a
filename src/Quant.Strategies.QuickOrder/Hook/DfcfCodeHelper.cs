/*
 * Finds a window by title and returns the first six-digit code in its title (mode 1) or in its
 * child texts (any other mode).
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Quant.Strategies.QuickOrder.Hook
{
    /// <summary>
    /// 跟随东方财富：从它的窗口读出当前证券代码
    /// </summary>
    public static class DfcfCodeHelper
    {
        /// <summary>
        /// Exactly six digits with no digit on either side: "1234567" gives nothing, while
        /// "ab600000 x" gives "600000".
        /// </summary>
        private static readonly Regex _code = new Regex(@"(?<!\d)\d{6}(?!\d)");

        /// <summary>
        /// mode 1 取主窗口标题中的代码，mode 2 取主窗口子控件文字中第一个代码；没有东方财富窗口或没有代码时为空串
        /// </summary>
        public static string GetStockNameCaptureWindow(int mode)
        {
            var window = NativeMethods.FindWindowByTitle("东方财富");
            if (window == System.IntPtr.Zero)
            {
                return string.Empty;
            }
            var texts = mode == 1 ? new[] { NativeMethods.GetText(window) } : NativeMethods.GetChildTexts(window);
            return texts.Select(p => _code.Match(p)).Where(p => p.Success).Select(p => p.Value).DefaultIfEmpty(string.Empty).First();
        }
    }
}
