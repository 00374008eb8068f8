/*
 * Continuous sound-recording session: the sound-recording base set up with the
 * SoundRecordingContinuosly method and the FlushStreamToDisk feature.
 */
namespace Capture
{
    public class SoundRecordingContinuoslyAudioSession : SoundRecordingAudioSession
    {
        public SoundRecordingContinuoslyAudioSession(ICaptureDataModel dataModel)
            : base(dataModel, CaptureSessionMethod.SoundRecordingContinuosly, CaptureFeature.FlushStreamToDisk)
        {
        }
    }
}
