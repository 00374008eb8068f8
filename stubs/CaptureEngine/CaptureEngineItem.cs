// Stands in for the item record of the unmanaged capture engine: one stream the engine records
// (web download, sound card, screen or video hooking), with the progress the engine reports.
using System;

namespace CaptureEngine
{
    public enum CaptureEngineItemState
    {
        Created = 0,
        Running,
        Finished,
        Stopped,
        Failed,
        Destroyed,
        Removed,
    }

    public enum CaptureEngineSourceKind
    {
        Web = 0,
        SoundCard,
        Screen,
        VideoHooking,
    }

    /// <summary>
    /// What the engine is asked to record. DurationSec 0 records until stopped (a link: the engine's LinkDurationSec).
    /// </summary>
    public class CaptureEngineRecordRequest
    {
        public string Url { get; set; }
        public string Name { get; set; }
        public string SourceKey { get; set; }
        public CaptureEngineSourceKind Kind { get; set; }
        public bool IsVideo { get; set; }
        public double DurationSec { get; set; }
        /// <summary>Bytes a second the stream delivers (for the size the engine reports).</summary>
        public long BytesPerSec { get; set; }
        /// <summary>Id and name of the player process a sound-card stream comes from.</summary>
        public int StreamingProcessId { get; set; }
        public string StreamingProcessName { get; set; }
        /// <summary>Signal level of a sound-card stream, 0..100.</summary>
        public int SignalLevel { get; set; }
        /// <summary>Frame rate of a video stream.</summary>
        public double FrameRate { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        /// <summary>When set, the engine reports the item failed after this many seconds.</summary>
        public double FailAfterSec { get; set; }
        /// <summary>The item is only listed (pick video) and starts when SaveItem is called.</summary>
        public bool WaitForSave { get; set; }
        /// <summary>Share of the video frames the capturer loses, 0..100 (video items).</summary>
        public double DroppedFramesPercent { get; set; }
        /// <summary>Share of the video buffers in use, 0..100 (how far the encoder lags).</summary>
        public int BufferLoadPercent { get; set; }
        /// <summary>Variance of the frame intervals the video hooking measures, 0..50.</summary>
        public double FrameRateVariance { get; set; }

        public CaptureEngineRecordRequest()
        {
            Url = string.Empty;
            Name = string.Empty;
            SourceKey = string.Empty;
            StreamingProcessName = string.Empty;
            Artist = string.Empty;
            Title = string.Empty;
            BytesPerSec = 16000;
            SignalLevel = 70;
            FrameRate = 25;
            StreamingProcessId = -1;
        }
    }

    public class CaptureEngineItem
    {
        internal CaptureEngineItem(int id, string sessionId, CaptureEngineRecordRequest request, string filePath)
        {
            Id = id;
            SessionId = sessionId;
            Request = request;
            FilePath = filePath;
            State = CaptureEngineItemState.Created;
            CreationTime = DateTime.Now;
        }

        public int Id { get; private set; }
        public string SessionId { get; private set; }
        public CaptureEngineRecordRequest Request { get; private set; }
        public CaptureEngineItemState State { get; internal set; }
        public DateTime CreationTime { get; private set; }

        /// <summary>Seconds recorded so far.</summary>
        public double RecordedSec { get; internal set; }
        public long BytesWritten { get; internal set; }
        public string FilePath { get; private set; }

        /// <summary>Video frames captured so far.</summary>
        public long CapturedFrames
        {
            get { return (long)(RecordedSec * Request.FrameRate * (100.0 - Request.DroppedFramesPercent) / 100.0); }
        }

        /// <summary>Video frames lost so far.</summary>
        public long DroppedFrames
        {
            get { return (long)(RecordedSec * Request.FrameRate) - CapturedFrames; }
        }

        /// <summary>Frames a second the capturer delivers.</summary>
        public double CapturedFrameRate
        {
            get { return Request.FrameRate * (100.0 - Request.DroppedFramesPercent) / 100.0; }
        }

        /// <summary>Video buffers of the encoder queue: six seconds of frames.</summary>
        public int AllVideoBuffers
        {
            get { return Math.Max(1, (int)(Request.FrameRate * 6)); }
        }

        public int FreeVideoBuffers
        {
            get { return AllVideoBuffers - AllVideoBuffers * Math.Max(0, Math.Min(100, Request.BufferLoadPercent)) / 100; }
        }

        /// <summary>The user asked to keep the item (pick video / save).</summary>
        public bool IsSaved { get; internal set; }

        public bool IsRunning
        {
            get { return State == CaptureEngineItemState.Running; }
        }

        public bool IsEnded
        {
            get { return State != CaptureEngineItemState.Created && State != CaptureEngineItemState.Running; }
        }
    }
}
