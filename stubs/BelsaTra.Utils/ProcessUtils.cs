// Replaces BelsaTra.Utils.ProcessUtils of the maker's BelsaTra.Utils library.
using System;
using System.Diagnostics;
using System.Linq;

namespace BelsaTra.Utils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// A running process of the name (without ".exe"); with currentSessionOnly only one of the current
        /// user session. Null when none runs.
        /// </summary>
        public static Process GetProcessByName(string name, bool currentSessionOnly)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 4);
            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(name);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "ProcessUtils: cannot list processes: " + ex.Message);
                return null;
            }
            if (!currentSessionOnly)
                return processes.FirstOrDefault();
            int session;
            try
            {
                session = Process.GetCurrentProcess().SessionId;
            }
            catch (Exception)
            {
                return processes.FirstOrDefault();
            }
            return processes.FirstOrDefault(p =>
            {
                try { return p.SessionId == session; }
                catch (Exception) { return false; }
            });
        }

        /// <summary>Sends WM_COPYDATA with the data to the window; returns the receiver's answer (zero on failure).</summary>
        public static IntPtr SendCopyDataMessage(IntPtr targetWindow, IntPtr senderWindow, Win32Structures.COPYDATASTRUCT data)
        {
            if (targetWindow == IntPtr.Zero)
                return IntPtr.Zero;
            try
            {
                return User32.SendMessage(targetWindow, User32.WM_COPYDATA, senderWindow, ref data);
            }
            catch (Exception ex)
            {
                // no user32 (not Windows)
                Logger.Instance().WriteLog(LogLevels.logERROR, "ProcessUtils: SendMessage failed: " + ex.Message);
                return IntPtr.Zero;
            }
        }
    }
}
