namespace ManagedInterfaces
{
    /// <summary>
    /// Settings of the video capture session.
    /// </summary>
    public interface ICaptureVideoConfig : ICaptureConfig
    {
        /// <summary>
        /// Whether captured video is analysed for vertical-sync problems.
        /// </summary>
        bool VSyncAnalysis { get; set; }

        /// <summary>
        /// Set when the user asked not to be warned about too little memory again.
        /// </summary>
        bool DoNotShowRAMLimitsWarningAgain { get; set; }
    }
}
