using System;

namespace Capture
{
    /// <summary>
    /// A sound-card stream (one player process, or -1 for the single stream): every 100 ms it reads
    /// the level the sound card last reported and rates the data as none, too quiet or good.
    /// </summary>
    public class SoundCardStream : SoundRecordingStream
    {
        /// <summary>
        /// Without data for this long the stream counts as receiving nothing.
        /// </summary>
        public static readonly TimeSpan NoDataAfter = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Levels below this (0..100) count as too quiet to record well.
        /// </summary>
        public const int MinGoodLevel = 10;

        private readonly CaptureEngine.SoundCard soundCard;

        public SoundCardStream(CaptureEngine.SoundCard soundCard, int streamId)
            : base(streamId)
        {
            this.soundCard = soundCard;
        }

        protected override void onDataQualityTimer()
        {
            _dataQualityTimer_Ticks++;

            int level;
            DateTime lastData;
            int streamId = IsAttached() ? Id : CaptureEngine.SoundCard.AnyStream;
            bool hasData = soundCard.TryGetStreamData(streamId, out level, out lastData) && DateTime.Now - lastData <= NoDataAfter;

            if (!hasData)
            {
                SignalStrengthLeft = 0;
                SignalStrengthRight = 0;
                if (DataQuality != ESoundRecordingDataQuality.NoDataReceived)
                {
                    DataQuality_NoDataReceived_Interval_Init();
                }

                DataQuality = ESoundRecordingDataQuality.NoDataReceived;
                DataQuality_NoDataReceived_Interval_Update();
                return;
            }

            SignalStrengthLeft = level;
            SignalStrengthRight = level;
            DataQuality = level < MinGoodLevel ? ESoundRecordingDataQuality.VolumeLevelTooLow : ESoundRecordingDataQuality.Good;
        }
    }
}
