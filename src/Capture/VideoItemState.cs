namespace Capture
{
    /// <summary>
    /// Display state of a captured video item.
    /// </summary>
    public enum VideoItemState
    {
        Available = 0,
        NotAvailable,
        Recording,
        Recorded,
        Error,
        Filtered,
    }
}
