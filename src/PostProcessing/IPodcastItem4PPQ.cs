namespace PostProcessing
{
    /// <summary>
    /// A podcast episode handed to the queue for download.
    /// </summary>
    public interface IPodcastItem4PPQ
    {
        string getEpisodeUID();

        /// <summary>
        /// The text shown in the queue ("podcast---episode").
        /// </summary>
        string getDescription();

        /// <summary>
        /// A video episode is to be kept as audio only.
        /// </summary>
        bool recordAsAudio();

        /// <summary>
        /// The queue tells the item where it downloads the episode from.
        /// </summary>
        void setDownloadUrl(string url);
    }
}
