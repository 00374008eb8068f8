/*
 * Three recording quality levels; an unset field defaults to HiQuality, value zero.
 */
namespace Capture
{
    public enum RecordingQuality
    {
        HiQuality,
        StudioQuality,
        StudioQuality192,
    }
}
