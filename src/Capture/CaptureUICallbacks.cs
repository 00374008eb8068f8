using System;
using System.Threading.Tasks;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// Dialogs the capture area needs from the GUI. The GUI sets the Func_* members when it
    /// starts.
    /// </summary>
    public static class CaptureUICallbacks
    {
        /// <summary>
        /// Shows the site in a dialog that runs the check script; the user logs in there. The
        /// result tells whether the user is logged in.
        /// </summary>
        public static Func<string, string, Task<bool>> Func_ShowCheckLoginDialogAsync;

        public static Task<bool> ShowCheckLoginDialogAsync(string url, string script)
        {
            var dialog = Func_ShowCheckLoginDialogAsync;
            if (dialog == null)
            {
                // Without a GUI no login can be checked or made; the page is opened as it is.
                Logger.Instance().WriteLog(LogLevels.logWARN, "CaptureUICallbacks.ShowCheckLoginDialogAsync(): no login dialog, url: " + url);
                return Task.FromResult(true);
            }

            return dialog(url, script);
        }
    }
}
