// Replaces BelsaTra.Utils.Win32Structures of the maker's BelsaTra.Utils library: Win32 structures used with
// window messages.
using System;
using System.Runtime.InteropServices;

namespace BelsaTra.Utils
{
    public static class Win32Structures
    {
        /// <summary>The data of a WM_COPYDATA message.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
    }
}
