/*
 * Creates tracked actions per tab through a singleton. Active actions light the tab Green when
 * running, and passive ones light it Yellow. One SynchronisedActionsList per tab is created on
 * first use and bound to that tab's TabIconState from AllActionsActivityStatesHandler.
 */
using ManagedInterfaces;
using System.Collections.Generic;

namespace IxroVex
{
    public class TormeraActionsMaster
    {
        public static TormeraActionsMaster Instance { get; private set; } = new TormeraActionsMaster();

        private TormeraActionsMaster()
        {
        }

        public ITormeraAction registerActiveAction(ETabButtonsSelection actionType, string loggableName)
        {
            // The loggableName parameter does not affect the action created here.
            return getActionsList(actionType).addNewAction(true);
        }

        public ITormeraAction registerPassiveAction(ETabButtonsSelection actionType, string loggableName)
        {
            return getActionsList(actionType).addNewAction(false);
        }

        private SynchronisedActionsList getActionsList(ETabButtonsSelection type)
        {
            SynchronisedActionsList returnList = null;
            // Locking the dictionary ensures that concurrent first registrations for the same tab
            // share one list instead of creating two.
            lock(allActions)
            {
                if(allActions.ContainsKey(type))
                {
                    returnList = allActions[type];
                }
                else
                {
                    returnList = new SynchronisedActionsList(AllActionsActivityStatesHandler.Instance.getTabIconStates(type));
                    allActions.Add(type, returnList);
                }
            }
            return returnList;
        }

        private Dictionary<ETabButtonsSelection, SynchronisedActionsList> allActions = new Dictionary<ETabButtonsSelection, SynchronisedActionsList>();
    }
}
