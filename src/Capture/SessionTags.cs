namespace Capture
{
    /// <summary>
    /// Tags the user sets for a whole capture session; every item recorded in the session takes
    /// them unless it has its own.
    /// </summary>
    public class SessionTags
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string Year { get; set; }
        public string Source { get; set; }
        public string Comment { get; set; }

        public SessionTags()
        {
            Artist = string.Empty;
            Album = string.Empty;
            Genre = string.Empty;
            Year = string.Empty;
            Source = string.Empty;
            Comment = string.Empty;
        }

        /// <summary>
        /// True when no tag is filled in.
        /// </summary>
        public virtual bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Artist) && string.IsNullOrEmpty(Album) && string.IsNullOrEmpty(Genre)
                    && string.IsNullOrEmpty(Year) && string.IsNullOrEmpty(Source) && string.IsNullOrEmpty(Comment);
            }
        }
    }
}
