using System;
using System.Runtime.InteropServices;
using Quant.Strategies.QuickOrder.Hook;

namespace Hook
{
    /// <summary>
    /// 全局键盘钩子：UninstallHook 卸下装着的钩子，没有装时什么也不做
    /// </summary>
    public class HookKeyBoard
    {
        /// <summary>
        /// 按键信息（KBDLLHOOKSTRUCT）
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HookStruct
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        private IntPtr _hook;

        public void UninstallHook()
        {
            if (_hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }
    }
}
