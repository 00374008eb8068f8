namespace ManagedInterfaces
{
    /// <summary>
    /// Snapshot of the capture engine's video capturing statistics: capturer, buffers, encoder,
    /// quality and (with VSync analysis) audio/video synchronisation. Times are seconds or
    /// milliseconds as the names say; rates are frames per second.
    /// </summary>
    public class VideoCaptureStatus
    {
        public long timeStampMSec;
        public double videoFrameDurationSec;

        #region Capturer
        public long capturedVideoFrames_byCapturer;
        public long missedVideoFrames_byCapturer;
        public long insertedVideoFrames_byCapturer;
        public long droppedVideoFrames_byCapturer;
        public long reconstructedVideoFrames_byCapturer;
        public long lastCapturedVideoFrameTimeStampMSec_byCapturer;
        public double overallCapturedVideoFrameRate_byCapturer;
        public double currentCapturedVideoFrameRate_byCapturer;
        #endregion

        #region Buffers
        public int freeVideoBuffers;
        public int allVideoBuffers;
        public int videoBufferOverflowCount;
        public long droppedVideoFrames_byVideoBufferOverflow;
        public double droppedAudioDurationSec_byVideoBufferOverflow;
        public int freeAudioBuffers;
        public int allAudioBuffers;
        public int audioBufferOverflowCount;
        public double droppedAudioDurationSec_byAudioBufferOverflow;
        #endregion

        #region Encoder
        public long droppedVideoFrames_byEncoder;
        public long insertedVideoFrames_byEncoder;
        public double overallDroppedAndInsertedVideoFrameSec_byEncoder;
        public double currentDroppedAndInsertedVideoFrameRate_byEncoder;
        #endregion

        /// <summary>
        /// Capture quality 0..1, now and over the whole recording.
        /// </summary>
        public double currentQuality;
        public double totalQuality;

        /// <summary>
        /// Synchronisation state; null when VSync analysis is off.
        /// </summary>
        public VSyncStatus vsyncStatus;

        /// <summary>
        /// Audio and video synchronisation found by the VSync analysis; either part is null when
        /// it has no data yet.
        /// </summary>
        public class VSyncStatus
        {
            public AudioSyncStatus audio;
            public VideoSyncStatus video;
        }

        public class AudioSyncStatus
        {
            public double movieTime;
            public long frameNumber;
            public long originalFrameNumber;
            public double audioDelay;
            public double audioVideoSyncOffset;
        }

        public class VideoSyncStatus
        {
            public double movieTime;
            public long frameNumber;
            public long originalFrameNumber;
            /// <summary>
            /// Offset of the video in frames.
            /// </summary>
            public int videoDelay;
            public int currentFramesLost;
            public int totalFramesLost;
        }
    }
}
