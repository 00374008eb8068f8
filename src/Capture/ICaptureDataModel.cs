namespace Capture
{
    /// <summary>
    /// The capture manager: holds the audio and video data models, starts and stops the engine
    /// for their sessions, and gives mute, volume and item actions per capture feature.
    /// </summary>
    public interface ICaptureDataModel
    {
        ICaptureAudioDataModel AudioDataModel { get; }
        ICaptureVideoDataModel VideoDataModel { get; }

        /// <summary>
        /// Opened-sources monitor of the capture area (which sites the user has open).
        /// </summary>
        CaptureOpenedSourceInfo OpenedSourceInfo { get; }

        /// <summary>
        /// Starts the engine for a session; the engine reports the start back.
        /// </summary>
        bool StartCaptureSession(CaptureSession session, CaptureSessionInfo sessionInfo, bool runConfigurationWizard);

        /// <summary>
        /// Stops the engine for a session; the engine reports the end back.
        /// </summary>
        void StopCaptureSession(CaptureSession session);

        bool IsCaptureFeatureMuted(CaptureFeature feature);
        void SetCaptureFeatureMuted(CaptureFeature feature, bool muted);
        int GetCaptureFeatureVolumeLevel(CaptureFeature feature);
        void SetCaptureFeatureVolumelevel(CaptureFeature feature, int volumeLevel);

        /// <summary>
        /// Runs an action (save, cancel, stop, remove, filter) on a captured item.
        /// </summary>
        bool DoActionForCaptureItem(CapturedItem item, CapturedItemAction action);
    }
}
