/*
 * Starts, detects, closes and kills a browser located by its executable path, matching running
 * processes only by that file's name, so a browser started by other means counts too. Launch
 * builds command-line switches from LaunchParams and stores them in lastLaunchParams after a
 * successful start; IsRunning(out) copies them back, and Kill or a fully successful Close forgets
 * them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// A browser of a site hint, run as a process from its executable path. It remembers the
    /// options it was launched with, so IsRunning can report them.
    /// </summary>
    public class ProcessSiteHintBrowser : SiteHintBrowser
    {
        /// <summary>
        /// Null until a Launch succeeds, and again after Kill or a fully successful Close; while
        /// null, IsRunning(out) reports default RunningParams.
        /// </summary>
        private Capture.LaunchParams lastLaunchParams;

        public ProcessSiteHintBrowser(string id, string name, string executablePath)
        {
            Id = id;
            Name = string.IsNullOrEmpty(name) ? id : name;
            // Environment variables in the path are expanded, so a path like
            // %ProgramFiles%\App\app.exe resolves on this machine.
            ExecutablePath = string.IsNullOrEmpty(executablePath) ? string.Empty : Environment.ExpandEnvironmentVariables(executablePath);
            // Checked once here; a browser installed or removed later is not noticed by this
            // instance.
            IsInstalled = !string.IsNullOrEmpty(ExecutablePath) && File.Exists(ExecutablePath);
        }

        public string ExecutablePath { get; private set; }

        private string ProcessName
        {
            get { return Path.GetFileNameWithoutExtension(ExecutablePath); }
        }

        public override bool Launch(string url)
        {
            return Launch(new Capture.LaunchParams { Url = url ?? string.Empty });
        }

        /// <summary>
        /// Restart closes a running browser first. Sandbox, full screen and maximized become
        /// command-line switches; the url comes last.
        /// </summary>
        public override bool Launch(Capture.LaunchParams param)
        {
            if (!IsInstalled)
            {
                return false;
            }

            // Close is tried first; Kill follows only if some process did not exit within its
            // wait, and Kill's result is not checked before the new start.
            if (param.Restart && IsRunning())
            {
                if (!Close())
                {
                    Kill();
                }
            }

            // Example: NoSandbox, FullScreen and Url a"b give --no-sandbox --start-fullscreen
            // "a%22b". Maximized is dropped when FullScreen is set, and flags such as ForceFullHD
            // add no switch but are still remembered.
            var args = string.Empty;
            if (param.NoSandbox) args += "--no-sandbox ";
            if (param.FullScreen) args += "--start-fullscreen ";
            else if (param.Maximized) args += "--start-maximized ";
            if (!string.IsNullOrEmpty(param.Url)) args += "\"" + param.Url.Replace("\"", "%22") + "\"";

            try
            {
                // Trim removes the trailing space left when no url follows the switches.
                Process.Start(new ProcessStartInfo(ExecutablePath, args.Trim()) { UseShellExecute = false });
                // Stored only after the process started, so a failed launch keeps the previous
                // parameters.
                lastLaunchParams = param;
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "ProcessSiteHintBrowser.Launch(): " + Id + ": " + e.Message);
                return false;
            }
        }

        public override bool IsRunning()
        {
            return getProcesses().Length > 0;
        }

        public override bool IsRunning(out Capture.RunningParams param)
        {
            param = new Capture.RunningParams();
            if (!IsRunning())
            {
                return false;
            }

            if (lastLaunchParams != null)
            {
                param.NoSandbox = lastLaunchParams.NoSandbox;
                param.ForceFullHD = lastLaunchParams.ForceFullHD;
                param.Is6chAudioEnabled = lastLaunchParams.Enable6chAudio;
                param.IsPreparedForVideoRecording = lastLaunchParams.PrepareForVideoRecording;
                param.SubtitlesWorkaroundApplied = lastLaunchParams.ApplySubtitlesWorkaround;
                param.IsPreparedForHighSpeedVideoRecording = lastLaunchParams.PrepareForHighSpeedVideoRecording;
                param.IsAdvancedSplittingAvailable = lastLaunchParams.PrepareForAdvancedSplitting;
            }

            return true;
        }

        public override bool Kill()
        {
            var ok = true;
            foreach (var process in getProcesses())
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                    ok = false;
                }
            }

            lastLaunchParams = null;
            return ok;
        }

        /// <summary>
        /// Asks every window of the browser to close and waits up to 5 s a process.
        /// </summary>
        public override bool Close()
        {
            var ok = true;
            foreach (var process in getProcesses())
            {
                try
                {
                    process.CloseMainWindow();
                    // Any process still alive after its wait makes the result false, which keeps
                    // lastLaunchParams and lets Launch fall back to Kill.
                    ok &= process.WaitForExit(5000);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }

            if (ok)
            {
                lastLaunchParams = null;
            }

            return ok;
        }

        private Process[] getProcesses()
        {
            if (string.IsNullOrEmpty(ProcessName))
            {
                return new Process[0];
            }

            try
            {
                // Already-exited processes are skipped; any exception, such as one from HasExited
                // on a process this account cannot query, yields an empty array, so the browser
                // then reads as not running.
                return Process.GetProcessesByName(ProcessName).Where(p => !p.HasExited).ToArray();
            }
            catch (Exception)
            {
                return new Process[0];
            }
        }
    }
}
