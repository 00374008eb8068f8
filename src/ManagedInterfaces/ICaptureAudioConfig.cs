namespace ManagedInterfaces
{
    /// <summary>
    /// Settings of the audio capture session.
    /// </summary>
    public interface ICaptureAudioConfig : ICaptureConfig
    {
    }
}
