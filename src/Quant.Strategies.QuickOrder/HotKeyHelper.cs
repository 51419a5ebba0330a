using System;
using System.Windows.Input;
using System.Windows.Interop;
using Quant.Common;
using Quant.Strategies.QuickOrder.Hook;

namespace Quant.Strategies.QuickOrder
{
    /// <summary>
    /// 下单热键（系统热键）：文字形如"Ctrl + Shift + B"，按动作号注册到一个只收消息的窗口，按下时发 HotKeyPressed(动作号)。
    /// 动作号：11 买入、12 卖出、13 融资买入、14 FundSellHotKey、15 MarginBuyHotKey、16 融券卖出、21 涨停买入
    /// </summary>
    public static class HotKeyHelper
    {
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_SHIFT = 0x0004;
        private const uint MOD_NOREPEAT = 0x4000;

        private static HwndSource _window;

        /// <summary>
        /// 热键按下（界面线程）
        /// </summary>
        public static event Action<int> HotKeyPressed;

        /// <summary>
        /// 键的文字：左右Ctrl、Alt、Shift 为"Ctrl""Alt""Shift"，数字键为"0"-"9"，其余为键名（如"B""F1"）
        /// </summary>
        public static string GetKeyChar(Key key)
        {
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    return "Ctrl";
                case Key.LeftAlt:
                case Key.RightAlt:
                    return "Alt";
                case Key.LeftShift:
                case Key.RightShift:
                    return "Shift";
            }
            if (key >= Key.D0 && key <= Key.D9)
            {
                return (key - Key.D0).ToString();
            }
            return key.ToString();
        }

        /// <summary>
        /// 启用热键时注册设置中保存的各热键；被占用的不生效
        /// </summary>
        public static void RegisterSavedHotKeys()
        {
            if (CustomSetting.IsHotKeysEnabled)
            {
                RegisterHotKey(11, CustomSetting.BuyHotKey);
                RegisterHotKey(12, CustomSetting.SellHotKey);
                RegisterHotKey(13, CustomSetting.FundBuyHotKey);
                RegisterHotKey(14, CustomSetting.FundSellHotKey);
                RegisterHotKey(15, CustomSetting.MarginBuyHotKey);
                RegisterHotKey(16, CustomSetting.MarginSellHotKey);
                RegisterHotKey(21, CustomSetting.HighLimitBuyKey);
            }
        }

        /// <summary>
        /// 注册热键；文字为空、认不出或已被别的程序占用时为 false
        /// </summary>
        public static bool RegisterHotKey(int id, string keys)
        {
            uint modifiers = 0;
            uint vk = 0;
            if (string.IsNullOrWhiteSpace(keys))
            {
                return false;
            }
            foreach (var part in keys.Split('+'))
            {
                var name = part.Trim();
                Key key;
                if (name == "Ctrl")
                {
                    modifiers |= MOD_CONTROL;
                }
                else if (name == "Alt")
                {
                    modifiers |= MOD_ALT;
                }
                else if (name == "Shift")
                {
                    modifiers |= MOD_SHIFT;
                }
                else if (name.Length == 1 && char.IsDigit(name[0]))
                {
                    vk = (uint)KeyInterop.VirtualKeyFromKey(Key.D0 + (name[0] - '0'));
                }
                else if (Enum.TryParse(name, out key))
                {
                    vk = (uint)KeyInterop.VirtualKeyFromKey(key);
                }
                else
                {
                    return false;
                }
            }
            return vk != 0 && NativeMethods.RegisterHotKey(GetWindow().Handle, id, modifiers | MOD_NOREPEAT, vk);
        }

        public static bool UnregisterHotKey(int id)
        {
            return _window != null && NativeMethods.UnregisterHotKey(_window.Handle, id);
        }

        private static HwndSource GetWindow()
        {
            if (_window == null)
            {
                // 父窗口为 HWND_MESSAGE（-3）：不显示、只收消息
                _window = new HwndSource(new HwndSourceParameters("QuickOrderHotKeys") { ParentWindow = new IntPtr(-3), WindowStyle = 0 });
                _window.AddHook(WndProc);
            }
            return _window;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_HOTKEY)
            {
                if (HotKeyPressed != null)
                {
                    HotKeyPressed(wParam.ToInt32());
                }
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
