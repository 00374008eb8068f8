/*
 * Starts, detects, closes, kills and brings to the front a player application located by its
 * executable path, matching running processes only by that path's file name. Unlike the browser
 * variant it starts the program without arguments and keeps no record of launches, so every method
 * works only from the current process list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// A player application of a site hint (e.g. a music service's desktop app), run as a process
    /// from its executable path.
    /// </summary>
    public class ProcessSiteHintPlayerApp : SiteHintPlayerApp
    {
        public ProcessSiteHintPlayerApp(string id, string name, string executablePath)
        {
            Id = id;
            Name = string.IsNullOrEmpty(name) ? id : name;
            // Environment variables in the path are expanded; null or empty leaves an empty path,
            // which makes IsInstalled false and the process list empty.
            ExecutablePath = string.IsNullOrEmpty(executablePath) ? string.Empty : Environment.ExpandEnvironmentVariables(executablePath);
            MaxAllowedInstances = 1;
        }

        public string ExecutablePath { get; private set; }

        public override bool IsInstalled
        {
            // Checked on every read, so installing or removing the program later is noticed.
            get { return !string.IsNullOrEmpty(ExecutablePath) && File.Exists(ExecutablePath); }
        }

        public override bool Launch()
        {
            if (!IsInstalled)
            {
                return false;
            }

            try
            {
                Process.Start(new ProcessStartInfo(ExecutablePath) { UseShellExecute = false });
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "ProcessSiteHintPlayerApp.Launch(): " + Id + ": " + e.Message);
                return false;
            }
        }

        public override bool IsRunning()
        {
            return getProcesses().Length > 0;
        }

        public override bool Kill()
        {
            var ok = true;
            foreach (var process in getProcesses())
            {
                try { process.Kill(); }
                catch (Exception) { ok = false; }
            }

            return ok;
        }

        public override bool Close()
        {
            var ok = true;
            foreach (var process in getProcesses())
            {
                try
                {
                    process.CloseMainWindow();
                    // Each process gets up to 5000 ms in turn, so several instances can take
                    // several times that; one that outlives its wait makes the result false.
                    ok &= process.WaitForExit(5000);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// Puts the main window of the first running instance in front. False when none runs or
        /// the window cannot be activated (no desktop).
        /// </summary>
        public override bool BringToTop()
        {
            // Instances without a main window are passed over.
            var process = getProcesses().FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            if (process == null)
            {
                return false;
            }

            try
            {
                // Restoring first brings back a minimized window; the result is taken from
                // SetForegroundWindow alone, which Windows can refuse.
                ShowWindow(process.MainWindowHandle, SW_RESTORE);
                return SetForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "ProcessSiteHintPlayerApp.BringToTop(): " + e.Message);
                return false;
            }
        }

        private Process[] getProcesses()
        {
            var name = Path.GetFileNameWithoutExtension(ExecutablePath);
            if (string.IsNullOrEmpty(name))
            {
                return new Process[0];
            }

            try
            {
                // Already-exited processes are skipped; an exception from the lookup or from
                // HasExited yields an empty array.
                return Process.GetProcessesByName(name).Where(p => !p.HasExited).ToArray();
            }
            catch (Exception)
            {
                return new Process[0];
            }
        }

        /// <summary>
        /// The Win32 ShowWindow command that restores a minimized or maximized window to its normal
        /// size.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
