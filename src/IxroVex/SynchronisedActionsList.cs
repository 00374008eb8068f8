/*
 * Keeps the actions of one tab in an active list and a passive list, and derives the tab's LED
 * from them. If any active action is running, the LED is Green. Otherwise, if any passive action
 * is running, it is Yellow. Otherwise it is None. The result is written to the tab's TabIconState,
 * which forwards changes to the global handler.
 */
using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
    public class SynchronisedActionsList
    {
        public SynchronisedActionsList(TabIconState tabIconState)
        {
            this.tabIconState = tabIconState;
            activeActionsList = new List<TormeraAction>();
            passiveActionsList = new List<TormeraAction>();
        }

        public TormeraAction addNewAction(bool activeOrPassive)
        {
            // The action is created outside the lock and starts not running, so adding it does not
            // change the LED.
            TormeraAction action = new TormeraAction(this);
            lock (this)
            {
                if (activeOrPassive)
                {
                    activeActionsList.Add(action);
                }
                else
                {
                    passiveActionsList.Add(action);
                }
            }
            return action;
        }

        public void RemoveAction(TormeraAction action)
        {
            lock(this)
            {
                // The action's list is not known, so removal is tried on both. Removing an action
                // that is absent does nothing.
                activeActionsList.Remove(action);
                passiveActionsList.Remove(action);
            }
            // Recomputing after removal turns the LED off when the removed action was the last
            // running one.
            onActionStatusChanged();
        }

        public void onActionStatusChanged()
        {
            ELedState newState = ELedState.None;

            lock (this)
            {
                foreach (TormeraAction action in activeActionsList)
                {
                    if (action.isRunning())
                    {
                        newState = ELedState.GreenState;
                        break;
                    }
                }

                // Passive actions are checked only when no active one runs, so Green takes
                // precedence over Yellow.
                if (newState == ELedState.None)
                {
                    foreach (TormeraAction action in passiveActionsList)
                    {
                        if (action.isRunning())
                        {
                            newState = ELedState.YellowState;
                            break;
                        }
                    }
                }
            }

            // The assignment happens outside the lock, so the handler's own lock is not taken
            // while this one is held.
            tabIconState.LedState = newState;
        }

        private TabIconState tabIconState;
        List<TormeraAction> activeActionsList;
        List<TormeraAction> passiveActionsList;
    }
}
