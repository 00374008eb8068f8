namespace ManagedInterfaces
{
    /// <summary>
    /// Notifications the kernel sends to every component through
    /// ITormeraComponent.onNotificationFromKernel.
    /// </summary>
    public enum ETormeraNotifications
    {
        AllComponentsInitialized = 0,
        AllOperationsStarted,
        InternetReconnected,
        SystemSuspending,
        SystemResumed,
        TormeraSessionChanged,
        TormeraClosing,
    }
}
