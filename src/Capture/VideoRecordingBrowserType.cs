/*
 * Two browser kinds for video recording; Internal is zero and the default.
 */
namespace Capture
{
    public enum VideoRecordingBrowserType
    {
        Internal,
        External,
    }
}
