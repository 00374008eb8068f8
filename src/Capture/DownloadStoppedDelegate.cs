/*
 * Callback signature taking a captured item and the DownloadResult its download stopped with.
 */
namespace Capture
{
    public delegate void DownloadStoppedDelegate(CapturedItem item, DownloadResult result);
}
