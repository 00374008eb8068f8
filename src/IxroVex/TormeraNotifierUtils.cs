/*
 * Finds the TormeraNotifier process or its tray window, and manages the notifier's autostart entry
 * under the current user's Windows Run key. The autostart entry is a value named TormeraNotifier
 * whose data is the full path to TormeraNotifier.exe next to the application, and that path is
 * resolved once and cached. Registry errors are logged and never thrown to callers.
 * TormeraNotifierRegistryMonitor watches the same Run key on a background thread until it is
 * stopped. It invokes a callback only when the TormeraNotifier value itself changes.
 */
using log4net;
using Microsoft.Win32;
using BelsaTra;
using BelsaTra.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace IxroVex
{
    public class TormeraNotifierUtils
    {
        /// <summary>
        /// The Run key is shared with TormeraNotifierRegistryMonitor, which watches this same
        /// subkey.
        /// </summary>
        public const string windowsRunRegKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static Process GetTormeraNotifierProcess()
        {
            return ProcessUtils.GetProcessByName("TormeraNotifier", true);
        }

        public static bool IsNotifierRunning()
        {
            // A null process from the lookup counts as not running.
            return GetTormeraNotifierProcess() != null;
        }

        public static IntPtr FindTormeraTrayWnd()
        {
            IntPtr ret = IntPtr.Zero;
            string appGeneration = GenUtils.TormeraAppGeneration;
            // The window title includes the app generation, so only a notifier window of the same
            // generation is found.
            string wnName = "TormeraNotifierForm" + appGeneration;

            int waitingCnt = 0;
            // The post-increment allows at most 50 tries with 100 ms sleeps, so up to about 5
            // seconds. The sleep also runs after a successful find, so every call takes at least
            // 100 ms.
            while (ret == IntPtr.Zero && waitingCnt++ < 50)
            {
                ret = User32.FindWindow(null, wnName);
                System.Threading.Thread.Sleep(100);
            }
            if (ret == IntPtr.Zero)
            {
                Logger.kernelLog.Warn("TormeraNotifier window not found!");
            }
            return ret;
        }

        /// <summary>
        /// Lazily filled by GetTormeraNotifierPath; it stays null while the path cannot be built.
        /// </summary>
        private static string tormeraNotifierPath = null;

        public static bool isAutoStartWithWindowsEnabled()
        {
            string val = GetAutoStartRegistryValue();
            // Autostart counts as enabled only when the stored value equals the exe path exactly,
            // with a case-sensitive ordinal comparison. A value pointing anywhere else counts as
            // disabled.
            return val == GetTormeraNotifierPath();
        }

        public static void checkAutoStartWithWindows(bool olderVersionDetected)
        {
            string val = GetAutoStartRegistryValue();
            // The value is written in every case except one: an older version was detected and the
            // value is missing or empty. If the value already exists, it is rewritten with the
            // current exe path.
            if (!olderVersionDetected || !string.IsNullOrEmpty(val))
            {
                AddAutoStartRegistryValue();
            }
        }

        public static void EnableAutoStartWithWindows()
        {
            AddAutoStartRegistryValue();
        }

        public static void DisableAutoStartWithWindows()
        {
            DeleteAutoStartRegistryValue();
        }

        /// <summary>
        /// Returns null when the value is absent. It returns string.Empty when opening or reading
        /// fails, for example when OpenSubKey returns null and GetValue then throws.
        /// </summary>
        private static string GetAutoStartRegistryValue()
        {
            RegistryKey key = null;
            string val = string.Empty;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(windowsRunRegKey, false);
                val = key.GetValue("TormeraNotifier") as string;
            }
            catch (Exception ex)
            {
                Logger.Instance().TormeraNotifierLog(LogLevels.logERROR, "Error setting registry value: " + ex.Message);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
            return val;
        }

        private static void SetAutoStartRegistryValue(string value)
        {
            RegistryKey key = null;
            try
            {
                // Opened writable, and the key is created nowhere here, so a missing Run key ends
                // in the logged exception.
                key = Registry.CurrentUser.OpenSubKey(windowsRunRegKey, true);
                key.SetValue("TormeraNotifier", value);
            }
            catch (Exception ex)
            {
                Logger.Instance().TormeraNotifierLog(LogLevels.logERROR, "Error setting registry value: " + ex.Message);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        private static void AddAutoStartRegistryValue()
        {
            // Nothing is written while the exe path cannot be resolved.
            if (!string.IsNullOrEmpty(GetTormeraNotifierPath()))
                SetAutoStartRegistryValue(GetTormeraNotifierPath());
        }

        private static void DeleteAutoStartRegistryValue()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(windowsRunRegKey, true);
                // DeleteValue without the throw flag throws when the value does not exist.
                // Disabling an already disabled autostart therefore only logs an error.
                key.DeleteValue("TormeraNotifier");
            }
            catch (Exception ex)
            {
                Logger.Instance().TormeraNotifierLog(LogLevels.logERROR, "Error deleting registry value: " + ex.Message);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        public static string GetTormeraNotifierPath()
        {
            // If building the path throws, the field stays null and the build is retried on the
            // next call.
            if (string.IsNullOrEmpty(tormeraNotifierPath))
            {
                try
                {
                    tormeraNotifierPath = Path.Combine(GenUtils.GetAppDir(), "TormeraNotifier.exe");
                }
                catch (Exception) { }
            }
            return tormeraNotifierPath;
        }
    }

    /// <summary>
    /// This class monitors the Registry key used to set TormeraNotifier autostart 
    /// and notifies when the key is changed by another process.
    /// Because of the limitations in the .NET framework regarding Registry notifications,
    /// we use a part of the Win32 notification API as found here:
    /// http://social.msdn.microsoft.com/Forums/en/netfxbcl/thread/851859c0-de24-4af7-9b46-8dde2bfd8d73
    /// </summary>
    public class TormeraNotifierRegistryMonitor
    {
        /// <summary>
        /// A single process-wide instance is created when the type is first used.
        /// </summary>
        static TormeraNotifierRegistryMonitor() { Instance = new TormeraNotifierRegistryMonitor(); }
        public static TormeraNotifierRegistryMonitor Instance { get; private set; }

        /// <summary>
        /// Handle of the stop event for the running thread. Ownership passes to that thread, which
        /// closes it.
        /// </summary>
        private IntPtr stopEvent = IntPtr.Zero;
        private Action RegistryValueChanged;
        private const int WAIT_OBJECT_0 = 0;

        public void Start(Action callbackOnRegValueChanged)
        {
            Stop();
            // Auto-reset event, initially unsignalled. Each Start creates a fresh one, so a
            // previous thread stopped by Stop() keeps its own handle.
            stopEvent = Kernel32.CreateEvent(IntPtr.Zero, false, false, null);
            this.RegistryValueChanged = callbackOnRegValueChanged;
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(backgroundThreadRun));
            thread.IsBackground = true;
            // The handle is passed as the thread argument, so the thread still holds it after
            // Stop() clears the field.
            thread.Start(this.stopEvent);
        }

        /// <summary>
        /// Signals the running thread to leave its wait; the thread closes the handle when it exits.
        /// </summary>
        public void Stop()
        {
            if (stopEvent != IntPtr.Zero)
            {
                Kernel32.SetEvent(stopEvent);
                stopEvent = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs until the stop event is signalled. Each pass re-arms a one-shot change notification
        /// and reports only when the TormeraNotifier value itself differs from before the wait, so
        /// changes to other Run entries are ignored.
        /// </summary>
        private void backgroundThreadRun(object param)
        {
            IntPtr changedEvent = Kernel32.CreateEvent(IntPtr.Zero, false, false, null);
            // The order fixes the wait result: index 0 (stop) returns WAIT_OBJECT_0 and index 1
            // (change) returns WAIT_OBJECT_0 + 1.
            IntPtr[] events = new IntPtr[] { (IntPtr)param, changedEvent };
            Advapi32.REG_NOTIFY_CHANGE filter = Advapi32.REG_NOTIFY_CHANGE.REG_NOTIFY_CHANGE_NAME | Advapi32.REG_NOTIFY_CHANGE.REG_NOTIFY_CHANGE_LAST_SET | Advapi32.REG_NOTIFY_CHANGE.REG_NOTIFY_CHANGE_ATTRIBUTES | Advapi32.REG_NOTIFY_CHANGE.REG_NOTIFY_CHANGE_SECURITY;

            bool continueMonitor = true;
            RegistryKey theKey = null;
            try
            {
                theKey = Registry.CurrentUser.OpenSubKey(TormeraNotifierUtils.windowsRunRegKey, true);
                // RegNotifyChangeKeyValue needs the native HKEY. Reflection reads RegistryKey's
                // non-public hkey SafeHandle and then its raw handle field.
                object hkeyObj = typeof(RegistryKey).InvokeMember("hkey", System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, theKey, null);
                IntPtr hKey = (IntPtr)typeof(System.Runtime.InteropServices.SafeHandle).InvokeMember("handle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, hkeyObj, null);
                while (continueMonitor)
                {
                    // The value is read before arming, so it can be compared once the notification
                    // fires.
                    string initialValue = theKey.GetValue("TormeraNotifier") as string;
                    // Arms an asynchronous notification that covers subkeys and signals
                    // changedEvent. It fires once, which is why it is re-armed on every pass.
                    Advapi32.RegNotifyChangeKeyValue(hKey, true, filter, changedEvent, true);
                    // 0xFFFFFFFF waits without timeout. Passing false for wait-all returns as soon
                    // as either event is signalled.
                    var result = Kernel32.WaitForMultipleObjects(2, events, false, 0xFFFFFFFF);
                    switch (result)
                    {
                        case WAIT_OBJECT_0:
                            continueMonitor = false;
                            break;
                        case (WAIT_OBJECT_0 + 1):
                            string currentValue = theKey.GetValue("TormeraNotifier") as string;
                            // String != compares contents, so null versus a value, or one path
                            // versus another, both count as a change.
                            if (currentValue != initialValue)
                            {
                                if (this.RegistryValueChanged != null)
                                    this.RegistryValueChanged();
                            }
                            break;
                        default:
                            // WAIT_FAILED: leave the loop.
                            continueMonitor = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().TormeraNotifierLog(LogLevels.logERROR, "Error accessing registry key/value: " + ex.Message);
            }
            finally
            {
                if (theKey != null)
                    theKey.Close();
                Kernel32.CloseHandle(changedEvent);
                // The stop event passed as the parameter is closed here, not in Stop().
                Kernel32.CloseHandle((IntPtr)param);
            }
        }
    }
}
