namespace ManagedInterfaces
{
    /// <summary>
    /// Settings shared by the audio and the video capture sessions.
    /// </summary>
    public interface ICaptureConfig
    {
        /// <summary>
        /// Set when the user asked not to be warned about incompatible applications again.
        /// </summary>
        bool DoNotCheckForIncompatibleAppsAgain { get; set; }

        /// <summary>
        /// Whether the filter bar above the captured items is shown.
        /// </summary>
        bool ShowFilterBar { get; set; }
    }
}
