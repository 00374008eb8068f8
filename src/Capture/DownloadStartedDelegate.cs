/*
 * Callback signature taking the captured item whose download has just started.
 */
namespace Capture
{
    public delegate void DownloadStartedDelegate(CapturedItem item);
}
