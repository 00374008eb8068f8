using CaptureCore;

namespace Capture
{
    /// <summary>
    /// Raised when post-processing brought new tags for a captured item.
    /// </summary>
    public delegate void PPQTagsChangedDelegate(CapturedItem item, ICaptureCoreItemTags tags);
}
