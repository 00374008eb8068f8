namespace ManagedInterfaces
{
    /// <summary>
    /// A job of a tab (a recording, a download ...) registered with the actions master; its
    /// running state drives the tab's activity LED and the stop-all button. Unregister it when it
    /// is no longer needed.
    /// </summary>
    public interface ITormeraAction
    {
        bool isRunning();

        void setActionStatus(bool status);

        void unregisterAction();
    }
}
