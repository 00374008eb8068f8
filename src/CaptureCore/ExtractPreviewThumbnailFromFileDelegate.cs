namespace CaptureCore
{
    /// <summary>
    /// Extracts a preview picture from the recorded file of an item and sets it on the item.
    /// </summary>
    public delegate void ExtractPreviewThumbnailFromFileDelegate(ICaptureCoreItem item, string filePath);
}
