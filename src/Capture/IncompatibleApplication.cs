/*
 * Describes an application that can disturb audio or video recording, with a criticality level for
 * each, and checks whether a process of that name is currently running. The constructor normalizes
 * the process name so the running check can pass it straight to Process.GetProcessesByName.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Capture
{
    /// <summary>
    /// An application known to disturb recording, as the server's capture-session data lists it.
    /// </summary>
    public class IncompatibleApplication : IIncompatibleApplication
    {
        public IncompatibleApplication(string name, string processName, CriticalityLevel audioRecordingCriticality, CriticalityLevel videoRecordingCriticality)
        {
            // Reduced to the bare file name, e.g. C:\Tools\app.exe becomes app; null becomes
            // empty, which IsRunning always treats as not running.
            ProcessName = Path.GetFileNameWithoutExtension(processName ?? string.Empty);
            // Falls back to the process name when no display name is given.
            Name = string.IsNullOrEmpty(name) ? ProcessName : name;
            AudioRecordingCriticality = audioRecordingCriticality;
            VideoRecordingCriticality = videoRecordingCriticality;
        }

        public string Name { get; private set; }
        public string ProcessName { get; private set; }
        public CriticalityLevel AudioRecordingCriticality { get; private set; }
        public CriticalityLevel VideoRecordingCriticality { get; private set; }

        /// <summary>
        /// True while a process of that name runs.
        /// </summary>
        public bool IsRunning()
        {
            if (string.IsNullOrEmpty(ProcessName))
            {
                return false;
            }

            try
            {
                var processes = Process.GetProcessesByName(ProcessName);
                foreach (var process in processes)
                {
                    // Only the count is needed, so each Process handle is released right away.
                    process.Dispose();
                }

                return processes.Length > 0;
            }
            catch (Exception)
            {
                // Any failure to enumerate processes is reported as not running.
                return false;
            }
        }
    }
}
