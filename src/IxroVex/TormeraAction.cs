using ManagedInterfaces;

namespace IxroVex
{
    /**
     * The TormeraAction object has to be unregistered, using the method "unregisterAction" when you don't need it anymore, to avoid memory leaks
     */
    public class TormeraAction : ITormeraAction
    {
        bool actionStatus = false;
        SynchronisedActionsList parentList;

        public TormeraAction(SynchronisedActionsList parent)
        {
            parentList = parent;
            actionStatus = false;
        }

        public bool isRunning()
        {
            return actionStatus;
        }

        public void setActionStatus(bool status)
        {
            // Only a real change triggers the parent re-evaluation, so setting the same status
            // again costs nothing.
            if(actionStatus != status)
            {
                actionStatus = status;
                parentList.onActionStatusChanged();
            }
        }

        public void unregisterAction()
        {
            parentList.RemoveAction(this);
        }
    }
}
