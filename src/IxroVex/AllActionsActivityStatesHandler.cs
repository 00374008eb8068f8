/*
 * Combines the LED state of every tab into two global flags: whether any action is running, and
 * whether any action exists at all. TabIconState instances report their changes to the handler
 * through the singleton. The handler keeps two sets of tab types and recomputes both flags after
 * each report. When the Stop All flag flips, the handler notifies bindings and toggles sleep
 * prevention. It then runs the registered Stop All callbacks on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    public class AllActionsActivityStatesHandler : BindableObject
    {
        public static AllActionsActivityStatesHandler Instance { get; private set; } = new AllActionsActivityStatesHandler();

        /// <summary>
        /// Holds tabs whose LED is Green or Yellow. A non-empty set enables Stop All.
        /// </summary>
        private HashSet<ManagedInterfaces.ETabButtonsSelection> tabsWithAnyActions = new HashSet<ManagedInterfaces.ETabButtonsSelection>();
        /// <summary>
        /// Holds only tabs whose LED is Green. It drives IsAnyActionRunning.
        /// </summary>
        private HashSet<ManagedInterfaces.ETabButtonsSelection> tabsWithRunningActions = new HashSet<ManagedInterfaces.ETabButtonsSelection>();

        /// <summary>
        /// The constructor fills this with one entry per ETabButtonsSelection value, so lookups by
        /// any enum value succeed.
        /// </summary>
        private Dictionary<ManagedInterfaces.ETabButtonsSelection, TabIconState> allTabIconStates = new Dictionary<ManagedInterfaces.ETabButtonsSelection, TabIconState>();
        
        /// <summary>
        /// This list is only changed and iterated inside UIDispatcher.BeginInvoke callbacks, so
        /// additions, removals and invocation all happen on the dispatcher thread.
        /// </summary>
        private List<Action> stopAllStateActions = new List<Action>();

        private AllActionsActivityStatesHandler()
        {
            foreach(ManagedInterfaces.ETabButtonsSelection type in Enum.GetValues(typeof(ManagedInterfaces.ETabButtonsSelection)))
            {
                allTabIconStates[type] = new TabIconState(type);
            }
        }

        public TabIconState getTabIconStates(ManagedInterfaces.ETabButtonsSelection tabType)
        {
            return allTabIconStates[tabType];
        }

        public void registerStopAllStateAction(Action action)
        {
            // The add is posted rather than done inline. An action registered just before a state
            // change therefore runs only if its add was queued ahead of the notification.
            UIDispatcher.BeginInvoke(() => stopAllStateActions.Add(action));
        }

        public void unRegisterStopAllStateAction(Action action)
        {
            UIDispatcher.BeginInvoke(() => stopAllStateActions.Remove(action));
        }

        private bool isStopAllEnabled = false;
        public bool IsStopAllEnabled
        {
            get
            {
                return isStopAllEnabled;
            }
            set
            {
                // Repeated assignments of the same value do nothing. Sleep prevention and the
                // callbacks fire only on a real transition.
                if (isStopAllEnabled != value)
                {
                    isStopAllEnabled = value;
                    Logger.Instance().WriteLog(LogLevels.logDEBUG, string.Format("AllActionsActivityStatesHandler : {0} StopAll button", (isStopAllEnabled ? "enable" : "disable")));
                    Notify(nameof(IsStopAllEnabled));
                    // Sleep is prevented while any tab has an action and allowed again when the
                    // last one clears.
                    PowerManagement.Instance.preventSleep(isStopAllEnabled, "AllActionsActivityStatesHandler");                    

                    // The callbacks take no argument, so each callback reads IsStopAllEnabled
                    // itself. By the time the callback runs, the value may already have changed
                    // again.
                    UIDispatcher.BeginInvoke(() =>
                    {
                        foreach (Action action in stopAllStateActions)
                        {
                            action();
                        }
                    });
                }
            }
        }

        private bool isAnyActionRunning = false;
        public bool IsAnyActionRunning
        {
            get
            {
                return isAnyActionRunning;
            }
            private set
            {
                if (isAnyActionRunning != value)
                {
                    isAnyActionRunning = value;
                    Notify(nameof(IsAnyActionRunning));
                }
            }
        }

        /// <summary>
        /// Example: tab A reports Green and tab B reports Yellow, giving running {A} and any {A,B}.
        /// A then reports None. IsAnyActionRunning becomes false, while IsStopAllEnabled stays true
        /// because of B.
        /// </summary>
        public void onTabActivityStatusChanged(ManagedInterfaces.ETabButtonsSelection tabType, ELedState newState)
        {
            // The lock keeps both set updates and the flag recomputation together when several
            // tabs report from different threads.
            lock(this)
            {
                switch (newState)
                {
                    case ELedState.GreenState:
                        tabsWithRunningActions.Add(tabType);
                        tabsWithAnyActions.Add(tabType);
                        break;
                    case ELedState.YellowState:
                        tabsWithRunningActions.Remove(tabType);
                        tabsWithAnyActions.Add(tabType);
                        break;
                    case ELedState.None:
                        tabsWithRunningActions.Remove(tabType);
                        tabsWithAnyActions.Remove(tabType);
                        break;
                }
                // Both flags are recomputed after every report, including for an ELedState value
                // that matches no case and leaves the sets untouched.
                IsAnyActionRunning = tabsWithRunningActions.Count > 0;
                IsStopAllEnabled = tabsWithAnyActions.Count > 0;
            }
        } 
    }
}
