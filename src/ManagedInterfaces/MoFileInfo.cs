namespace ManagedInterfaces
{
    /// <summary>
    /// A local media file as the music organizer reports it (search results, best duplicates).
    /// </summary>
    public class MoFileInfo
    {
        public string Path { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Length in milliseconds.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// A music file; otherwise a movie or other entertainment file.
        /// </summary>
        public bool IsMusic { get; set; }

        /// <summary>
        /// Path of the cover picture; null or empty when the file has none.
        /// </summary>
        public string CoverPath { get; set; }

        /// <summary>
        /// The user has reviewed (listened to and accepted) the file.
        /// </summary>
        public bool IsReviewed { get; set; }

        /// <summary>
        /// The file can be cut in the editor.
        /// </summary>
        public bool CutEnabled { get; set; }

        public override string ToString()
        {
            return Artist + " - " + Title + " (" + Path + ")";
        }
    }
}
