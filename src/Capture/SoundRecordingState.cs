/*
 * Four sound recording states, with Unset at zero and so the default.
 */
namespace Capture
{
    public enum SoundRecordingState
    {
        Unset,
        WaitForStreams,
        WaitForSoundFromStreams,
        RecordingStreams,
    }
}
