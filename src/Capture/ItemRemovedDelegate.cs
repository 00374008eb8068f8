namespace Capture
{
    /// <summary>
    /// Raised when an item leaves a collection (for example once it has aged).
    /// </summary>
    public delegate void ItemRemovedDelegate(CapturedItem item);
}
