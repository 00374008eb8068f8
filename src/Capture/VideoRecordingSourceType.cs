/*
 * Two video recording source kinds; Stream is zero and so the default.
 */
namespace Capture
{
    public enum VideoRecordingSourceType
    {
        Stream,
        Link,
    }
}
