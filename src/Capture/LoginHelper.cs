/*
 * Asks the user to confirm login once per host. Hosts that passed are remembered in a static
 * CheckedHosts shared by all callers until CleanCheckedHosts empties it.
 */
using ManagedInterfaces;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;


namespace Capture
{
    public static class LoginHelper
    {
        private static CheckedHosts checkedHosts = new CheckedHosts();

        public static async Task<bool> IsLoggedIn(string url, ICaptureVideoDataModel videoDataModel)
        {
            var result = true;
            // The Uri constructor throws for a relative or malformed url.
            var _host = new Uri(url).Host;
            if (!checkedHosts.ExistInBag(_host))
            {
                var script = videoDataModel.GetCheckVideoPageScripts();
                result = await CaptureUICallbacks.ShowCheckLoginDialogAsync(url, script);
                // A failed check is not remembered, so the dialog appears again on the next call
                // for that host.
                if (result)
                {
                    checkedHosts.Add(_host);
                }
            }

            return result;
        }

        public static void CleanCheckedHosts()
        {
            checkedHosts.RemoveAll();
        }

    }
}
