namespace GlobalPlayer
{
    /// <summary>
    /// Told by GlobalPlayerControlsDataModel about every change of the volume (0..100) and of
    /// mute.
    /// </summary>
    public interface IVolumeControlListener
    {
        void setVolume(int volumePercent);
        void setMuted(bool muted);
    }
}
