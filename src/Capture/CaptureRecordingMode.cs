/*
 * Three capture recording modes; None is zero, so it is the default.
 */
namespace Capture
{
    public enum CaptureRecordingMode
    {
        None,
        CaptureRecording,
        QueueDownloading,
    }
}
