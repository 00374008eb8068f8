namespace ManagedInterfaces
{
    /// <summary>
    /// The capture engine's monitor of the capture sources (sites, player applications) the user
    /// has open. While started it reports the list of open sources to its listener on every
    /// change.
    /// </summary>
    public interface IOpenedSourcesMonitorCS
    {
        void SetListener(IOpenedSourcesMonitorListenerCS listener);

        void Start();

        void Stop();
    }
}
