namespace Capture
{
    /// <summary>
    /// Actions the user can take on a captured item.
    /// </summary>
    public enum CapturedItemAction
    {
        Save = 0,
        Cancel,
        Remove,
        Filter,
        Stop,
    }
}
