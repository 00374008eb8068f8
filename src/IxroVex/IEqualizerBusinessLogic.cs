namespace IxroVex
{
    /// <summary>
    /// What the equalizer's data model tells the business logic that applies the equalizer to
    /// the audio engine.
    /// </summary>
    public interface IEqualizerBusinessLogic
    {
        /// <summary>
        /// Whether the player of the current item plays through the equalizer.
        /// </summary>
        bool isEqualizerUsedByCurrentPlayingItem();

        void onActiveStatusChanged();

        void onVolumeValuesChanged();
    }
}
