using System;
using System.Runtime.InteropServices;
using Quant.Strategies.QuickOrder.Hook;

namespace Hook
{
    /// <summary>
    /// 全局键盘钩子（WH_KEYBOARD_LL）：创建即安装，每次按下键交给 keyPress，它把 handle 设为 true 时这个键不再往下传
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

        /// <param name="threadID">当前前台窗口的线程</param>
        public delegate void KeyPressHandler(HookStruct hookStruct, int threadID, out bool handle);

        private readonly KeyPressHandler _keyPress;

        /// <summary>
        /// 钩子存续期间须保持引用
        /// </summary>
        private readonly NativeMethods.HookProc _proc;

        private IntPtr _hook;

        public HookKeyBoard(KeyPressHandler keyPress)
        {
            _keyPress = keyPress;
            _proc = HookProc;
            _hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD_LL, _proc, NativeMethods.GetModuleHandle(null), 0);
        }

        public void UninstallHook()
        {
            if (_hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            var message = wParam.ToInt32();
            if (nCode >= 0 && (message == NativeMethods.WM_KEYDOWN || message == NativeMethods.WM_SYSKEYDOWN))
            {
                uint processID;
                var threadID = (int)NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out processID);
                bool handle;
                _keyPress(Marshal.PtrToStructure<HookStruct>(lParam), threadID, out handle);
                if (handle)
                {
                    return (IntPtr)1;
                }
            }
            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }
    }
}
