/*
 * Tracks whether the app has lost internet access, as reported by callers setting
 * NoInternetAvailable, and applies each change on the UI dispatcher. A real change toggles every
 * registered tab's IsEnabled, refreshes WindowsInternetIsOnline from the Windows network list
 * manager, and then either starts a five-minute timer that calls the server API's rediscovery or
 * stops it and runs the reconnect actions. While DontSetNoInternetFlag_LoginInProgress is true,
 * set requests are dropped.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Net.NetworkInformation;
using System.Timers;
using BelsaTra.RSControls;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    internal class InternetConnectionChecker {
        /// <summary>
        /// Returns true when the check cannot be made: on non-NT platforms, on Windows major
        /// versions below 6, or when the COM call throws.
        /// </summary>
        public static bool IsWindowsConnectedToInternet() {

        bool connected = true;
        var os = Environment.OSVersion;
        if (os.Platform == PlatformID.Win32NT && os.Version.Major >= 6)
            {
                try
                {
                    // Queries the Windows Network List Manager through COM interop.
                    var manager = (INetworkListManager)new NetworkListManager();
                    if (manager != null)
                    {
                        connected = manager.IsConnectedToInternet;
                    }
                }
                catch (Exception)
                {
                }
            }
            return connected;
        }
    }

    public class InternetStatus : BindableObject
    {
        public static InternetStatus Instance {get; private set;}

        static InternetStatus()
        {
            InternetStatus.Instance = new InternetStatus();
        }

        private List<InternetDependingTabData> tabList = new List<InternetDependingTabData>() ;
        private List<Action> internetReconnectedActions = new List<Action>() ;
        private bool noInternetAvailable;

        private InternetStatus()
        {
            DontSetNoInternetFlag_LoginInProgress = false;
        }

        public bool DontSetNoInternetFlag_LoginInProgress { get; set; }

        public bool NoInternetAvailable
        {
            get { return noInternetAvailable; }
            set
            {
                // The value is applied asynchronously on the UI thread, so reading the property
                // right after setting it can still return the old value.
                UIDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // This flag is read when the queued action runs, not when
                                        // the setter is called.
                                        if (DontSetNoInternetFlag_LoginInProgress)
                                        {
                                            return;
                                        }
                                        
                                        // Setting the same value again does nothing, so the timer
                                        // and the reconnect actions react only to a real
                                        // transition.
                                        if (noInternetAvailable != value)
                                        {
                                            WindowsInternetIsOnline = InternetConnectionChecker.IsWindowsConnectedToInternet();
                                            this.noInternetAvailable = value;
                                            Notify("NoInternetAvailable");

                                            foreach (InternetDependingTabData tabData in tabList)
                                            {
                                                // Tabs registered later get the current state in
                                                // addInternetDependingTab.
                                                tabData.IsEnabled = !noInternetAvailable;
                                            }

                                            if (value)
                                            {
                                                // startTimer creates the timer only on its first
                                                // call and restarts the same instance afterwards.
                                                startTimer();
                                            }
                                            else
                                            {
                                                stopTimer();
                                                
                                                // Actions run in registration order on the UI thread
                                                // on every reconnect; none are removed after
                                                // running.
                                                foreach (Action action in internetReconnectedActions)
                                                {
                                                    action();
                                                }
                                            }
                                        }
                                    }));
            }
        }


        private Timer internetCheckTimer; 

        private void startTimer()
        {
            if (internetCheckTimer == null)
            {
                internetCheckTimer = new Timer();
                // 300000 ms is 5 minutes between checks while offline.
                internetCheckTimer.Interval = 300000; //5 minutes
                internetCheckTimer.Elapsed += new ElapsedEventHandler(internetCheckTimer_Elapsed);
            }

            internetCheckTimer.Start();
        }

        private void stopTimer()
        {
            if (internetCheckTimer != null)
            {
                internetCheckTimer.Stop();
            }
        }

        private void internetCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this check runs off
            // the UI thread.
            checkForInternetAvailability();
        }



        public void checkForInternetAvailability()
        {
            // The check runs only while offline, and the in-progress flag stops a second call from
            // starting while doRediscovery is still running synchronously.
            if (NoInternetAvailable && !CheckForInternetAvailabilityInProgress)
            {
                CheckForInternetAvailabilityInProgress = true;

                TormeraServerBaseAPI.doRediscovery("checkForInternetAvailability");                
                
                CheckForInternetAvailabilityInProgress = false;
            }
        }

        private bool checkForInternetAvailabilityInProgress;

        public bool CheckForInternetAvailabilityInProgress
        {
            get { return checkForInternetAvailabilityInProgress; }
            set
            {
                this.SetAndNotify(ref checkForInternetAvailabilityInProgress, value, "CheckForInternetAvailabilityInProgress");
            }
        }





        public void addInternetDependingTab(InternetDependingTabData tabData)
        {
            this.tabList.Add(tabData);
            // A newly added tab is enabled or disabled at once according to the current flag.
            tabData.IsEnabled = !noInternetAvailable;
        }

        public void addInternetReconnectedAction(Action action)
        {
            // Null actions are ignored.
            if (action != null)
            {
                internetReconnectedActions.Add(action);
            }
        }

        /// <summary>
        /// Starts true, matching the checker's fallback when Windows cannot be queried.
        /// </summary>
        private bool windowsInternetIsOnline = true;

        public bool WindowsInternetIsOnline
        {
            get { return windowsInternetIsOnline; }
            private set
            {
                if (windowsInternetIsOnline != value)
                {
                windowsInternetIsOnline = value;
                Notify("WindowsInternetIsOnline");
                }
            }
        }


    }
}
