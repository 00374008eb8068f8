using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// The sound-card recording of the audio data model: its streams read the engine's sound card.
    /// </summary>
    public class SoundRecording : SoundRecordingBase
    {
        private readonly CaptureEngine.SoundCard soundCard;
        private bool isHighSpeedHookingEnabled;
        private bool isOptimizedForAudiobooks;

        public SoundRecording(ICaptureDataModel dataModel, CaptureEngine.SoundCard soundCard)
            : base(dataModel)
        {
            this.soundCard = soundCard;
        }

        /// <summary>
        /// Capturing while a session runs and at least one stream receives data.
        /// </summary>
        public override bool IsHooking
        {
            get { return IsActive && Streams.CountSafe > 0 && !NoDataReceived; }
        }

        /// <summary>
        /// Only takes effect while the session's site allows it and before data arrived.
        /// </summary>
        public override bool IsHighSpeedHookingEnabled
        {
            get { return isHighSpeedHookingEnabled && CanHaveHighSpeedHooking; }
            set
            {
                var newValue = value && CanEnableHighSpeedHooking;
                if (isHighSpeedHookingEnabled != newValue)
                {
                    isHighSpeedHookingEnabled = newValue;
                    Notify("IsHighSpeedHookingEnabled");
                }
            }
        }

        public override bool IsOptimizedForAudiobooks
        {
            get { return isOptimizedForAudiobooks && CanHaveOptimizationsForAudiobooks; }
            set
            {
                var newValue = value && CanEnableOptimizationsForAudiobooks;
                if (isOptimizedForAudiobooks != newValue)
                {
                    isOptimizedForAudiobooks = newValue;
                    Notify("IsOptimizedForAudiobooks");
                }
            }
        }

        protected override SoundRecordingStream CreateStream(int streamId)
        {
            return new SoundCardStream(soundCard, streamId);
        }
    }
}
