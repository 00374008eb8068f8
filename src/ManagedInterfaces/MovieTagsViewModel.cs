namespace ManagedInterfaces
{
    /// <summary>
    /// The tags of one movie or TV episode found by the movie autotagger; getFullMovieTags fills
    /// in the details of a found entry.
    /// </summary>
    public class MovieTagsViewModel : BindableObject
    {
        private string title;
        private string year;
        private string genre;
        private string description;
        private string coverUrl;

        /// <summary>
        /// The autotagger's id of the movie.
        /// </summary>
        public string Id { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; Notify(nameof(Title)); }
        }

        public string Year
        {
            get { return year; }
            set { year = value; Notify(nameof(Year)); }
        }

        public string Genre
        {
            get { return genre; }
            set { genre = value; Notify(nameof(Genre)); }
        }

        public string Description
        {
            get { return description; }
            set { description = value; Notify(nameof(Description)); }
        }

        public string CoverUrl
        {
            get { return coverUrl; }
            set { coverUrl = value; Notify(nameof(CoverUrl)); }
        }

        /// <summary>
        /// Set once the details were read.
        /// </summary>
        public bool HasFullTags { get; set; }
    }
}
