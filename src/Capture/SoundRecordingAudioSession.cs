/*
 * Abstract base for sound-recording sessions that forwards stream and process events to the shared
 * SoundRecording model after the base handling has run. A created stream calls OnItemStarted. A
 * destroyed or finished stream calls OnItemEnded; both paths call it, so an item that gets both
 * events reaches OnItemEnded twice. Streaming process creation and destruction are forwarded
 * unchanged. Started, stopped and removed events only reach the base.
 */
using CaptureCore;


namespace Capture
{
    public abstract class SoundRecordingAudioSession : AudioSession
    {
        public SoundRecordingAudioSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
            : base (dataModel, sessionType, captureFeature)
        {
        }

        /// <summary>
        /// The property is virtual so a subclass can supply a different recorder; by default it
        /// reads the shared audio data model each time it is accessed.
        /// </summary>
        public virtual SoundRecordingBase SoundRecording
        {
            get { return _dataModel.AudioDataModel.SoundRecording; }
        }

        public override void OnStreamCreated(CapturedItem item)
        {
            base.OnStreamCreated(item);
            SoundRecording.OnItemStarted(item);
        }

        public override void OnStreamDestroyed(CapturedItem item)
        {
            base.OnStreamDestroyed(item);
            SoundRecording.OnItemEnded(item);
        }

        public override void OnStreamStarted(CapturedItem item)
        {
            base.OnStreamStarted(item);
        }

        public override void OnStreamFinished(CapturedItem item)
        {
            base.OnStreamFinished(item);
            SoundRecording.OnItemEnded(item);
        }

        public override void OnStreamStopped(CapturedItem item)
        {
            base.OnStreamStopped(item);
        }

        public override void OnStreamRemoved(CapturedItem item)
        {
            base.OnStreamRemoved(item);
        }

        public override void OnStreamingProcessCreated(StreamingProcessInfo processInfo)
        {
            base.OnStreamingProcessCreated(processInfo);
            SoundRecording.OnStreamingProcessCreated(processInfo);
        }

        public override void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo)
        {
            base.OnStreamingProcessDestroyed(processInfo);
            SoundRecording.OnStreamingProcessDestroyed(processInfo);
        }

    }
}
