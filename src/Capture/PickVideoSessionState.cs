namespace Capture
{
    /// <summary>
    /// Steps of a pick-video session: waiting for videos, videos offered, one picked.
    /// </summary>
    public enum PickVideoSessionState
    {
        Init = 0,
        Detecting,
        ItemsAvailable,
        Picked,
    }
}
