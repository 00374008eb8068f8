/*
 * Adds podcast and episode IDs, fixed at construction, to the base display data, plus a type and a
 * publish date that raise change notifications.
 */
namespace IxroVex
{
    /// <summary>
    /// Display and play data of a podcast episode.
    /// </summary>
    public class Podcast_LivingItemDisplayData : LivingItemDisplayData
    {
        /// <summary>
        /// New items start as streamed, with an empty publish date.
        /// </summary>
        private ePodcastType podcastType = ePodcastType.streamed;
        private string podcastEpisodePublishDate = string.Empty;

        public Podcast_LivingItemDisplayData(string broadcastUID, string podcastUID, string episodeUID, string resource, string path, string navigationUrl)
            : base(broadcastUID, resource, path, navigationUrl)
        {
            // Null IDs become empty strings, so readers never see null here.
            PodcastUID = podcastUID ?? string.Empty;
            EpisodeUID = episodeUID ?? string.Empty;
        }

        public string PodcastUID { get; private set; }

        public string EpisodeUID { get; private set; }

        public ePodcastType PodcastType
        {
            get { return podcastType; }
            set
            {
                // Setting the same value again raises nothing.
                if (podcastType != value)
                {
                    podcastType = value;
                    Notify("PodcastType");
                }
            }
        }

        public string PodcastEpisodePublishDate
        {
            get { return podcastEpisodePublishDate; }
            set
            {
                if (podcastEpisodePublishDate != value)
                {
                    podcastEpisodePublishDate = value;
                    Notify("PodcastEpisodePublishDate");
                }
            }
        }
    }
}
