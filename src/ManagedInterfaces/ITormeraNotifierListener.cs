namespace ManagedInterfaces
{
    /// <summary>
    /// Told when the tray notifier process has started (its window is ready) or has stopped.
    /// </summary>
    public interface ITormeraNotifierListener
    {
        void onTormeraNotifierStarted();

        void onTormeraNotifierStopped();
    }
}
