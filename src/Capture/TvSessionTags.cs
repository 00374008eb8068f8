/*
 * Session tags for a TV recording that add title, show, network and lyrics texts to the base tags
 * and count as empty only when all of these and the base tags are blank.
 */
namespace Capture
{
    /// <summary>
    /// Session tags of a TV recording started from the TV tab.
    /// </summary>
    public class TvSessionTags : SessionTags
    {
        public string Title { get; set; }
        public string TvShow { get; set; }
        public string TvNetworkName { get; set; }
        public string Lyrics { get; set; }

        public TvSessionTags()
        {
            // Every field starts empty rather than null.
            Title = string.Empty;
            TvShow = string.Empty;
            TvNetworkName = string.Empty;
            Lyrics = string.Empty;
        }

        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty && string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(TvShow)
                    && string.IsNullOrEmpty(TvNetworkName) && string.IsNullOrEmpty(Lyrics);
            }
        }
    }
}
