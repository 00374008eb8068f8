using System;

namespace Capture
{
    /// <summary>
    /// Engine features a capture session switches on; flags, so a session may combine several
    /// (audio capture with sound tagging). 0 means no special feature.
    /// </summary>
    [Flags]
    public enum CaptureFeature
    {
        None = 0,
        AUDIO_CAPTURE = 1,
        SOUND_TAGGING = 2,
        FlushStreamToDisk = 4,
        videoFeature = 8,
        RecordScreenVideo = 16,
        SaveAll = 32,

        audioFeature = AUDIO_CAPTURE,
    }
}
