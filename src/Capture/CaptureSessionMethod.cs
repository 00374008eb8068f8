namespace Capture
{
    /// <summary>
    /// The ways a capture session can record: the audio methods of the audio data model and the
    /// video methods of the video data model.
    /// </summary>
    public enum CaptureSessionMethod
    {
        None = 0,
        InternetRecordingAudio,
        SoundRecordingContinuosly,
        SoundRecordingWithTagging,
        SaveAll,
        PickVideo,
        RecordScreenVideo_Auto,
        RecordScreenVideo_Manual,
    }
}
