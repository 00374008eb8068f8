namespace Capture
{
    /// <summary>
    /// Quality of the data a sound-card stream delivers.
    /// </summary>
    public enum ESoundRecordingDataQuality
    {
        NoDataReceived = 0,
        VolumeLevelTooLow,
        Good,
    }
}
