namespace Capture
{
    /// <summary>
    /// Update of the capture browser (the browser the capture engine prepares for recording).
    /// </summary>
    public interface ICbUpdate
    {
        bool IsUpdateAvailable { get; }
        bool IsUpdating { get; }
        int Progress { get; }
        bool StartUpdate();
    }
}
