// Replaces BelsaTra.Utils.User32 of the maker's BelsaTra.Utils library: user32.dll imports (Windows only).
using System;
using System.Runtime.InteropServices;

namespace BelsaTra.Utils
{
    public static class User32
    {
        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref Win32Structures.COPYDATASTRUCT lParam);
    }
}
