// Replaces BelsaTra.Utils.Advapi32 of the maker's BelsaTra.Utils library: advapi32.dll imports (Windows only).
using System;
using System.Runtime.InteropServices;

namespace BelsaTra.Utils
{
    public static class Advapi32
    {
        [Flags]
        public enum REG_NOTIFY_CHANGE : uint
        {
            REG_NOTIFY_CHANGE_NAME = 0x1,
            REG_NOTIFY_CHANGE_ATTRIBUTES = 0x2,
            REG_NOTIFY_CHANGE_LAST_SET = 0x4,
            REG_NOTIFY_CHANGE_SECURITY = 0x8,
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, REG_NOTIFY_CHANGE dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);
    }
}
