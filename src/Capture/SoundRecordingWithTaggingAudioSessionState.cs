namespace Capture
{
    /// <summary>
    /// Steps of a sound-card session with tagging.
    /// </summary>
    public enum SoundRecordingWithTaggingAudioSessionState
    {
        Init = 0,
        AskingSessionTags,
        WaitingForData,
        Recording,
    }
}
