namespace MOP
{
    /// <summary>
    /// A subtitle the subtitles autotagger found for a movie or episode.
    /// </summary>
    public class SubtitleSearchResult
    {
        /// <summary>
        /// The autotagger's id of the subtitle, used to download it.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// The language as a culture name ("en", "de-DE").
        /// </summary>
        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// The page the subtitle is offered on.
        /// </summary>
        public string PageUrl { get; set; } = string.Empty;
    }
}
