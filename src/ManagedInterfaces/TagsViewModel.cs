/*
 * Holds the editable tags of one media file as strings and flags for data binding. Every setter
 * goes through the base class's SetAndNotify, and Clone gives an independent copy, so an edit can
 * be thrown away without touching the original.
 */
namespace ManagedInterfaces
{
    /// <summary>
    /// The tags of one media file (movie, episode or track) as they are shown, edited and written
    /// to the file.
    /// </summary>
    public class TagsViewModel : BindableObject
    {
        private string title;
        private string artist;
        private string album;
        private string genre;
        private string year;
        private string description;
        private string coverUrl;
        /// <summary>
        /// Starts as true, so a new object is a movie and IsTVSeries is false until IsMovie is set
        /// to false.
        /// </summary>
        private bool isMovie = true;
        private string seasonNr;
        private string episodeNr;

        public string Title
        {
            get { return title; }
            set { SetAndNotify(ref title, value); }
        }

        public string Artist
        {
            get { return artist; }
            set { SetAndNotify(ref artist, value); }
        }

        public string Album
        {
            get { return album; }
            set { SetAndNotify(ref album, value); }
        }

        public string Genre
        {
            get { return genre; }
            set { SetAndNotify(ref genre, value); }
        }

        public string Year
        {
            get { return year; }
            set { SetAndNotify(ref year, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetAndNotify(ref description, value); }
        }

        public string CoverUrl
        {
            get { return coverUrl; }
            set { SetAndNotify(ref coverUrl, value); }
        }

        /// <summary>
        /// A movie; otherwise an episode of a TV series with SeasonNr and EpisodeNr.
        /// </summary>
        public bool IsMovie
        {
            get { return isMovie; }
            // IsTVSeries has no field of its own, so this setter also names it for notification;
            // without that, bindings to IsTVSeries would keep showing the old value.
            set { SetAndNotify(ref isMovie, value, nameof(IsMovie), nameof(IsTVSeries)); }
        }

        public bool IsTVSeries
        {
            get { return !isMovie; }
        }

        public string SeasonNr
        {
            get { return seasonNr; }
            set { SetAndNotify(ref seasonNr, value); }
        }

        public string EpisodeNr
        {
            get { return episodeNr; }
            set { SetAndNotify(ref episodeNr, value); }
        }

        /// <summary>
        /// A copy with the same tags, for editing without changing this one.
        /// </summary>
        public TagsViewModel Clone()
        {
            TagsViewModel copy = new TagsViewModel();
            // Fields are copied directly instead of through the setters, so the new object raises
            // no change notifications while it is filled.
            copy.title = title;
            copy.artist = artist;
            copy.album = album;
            copy.genre = genre;
            copy.year = year;
            copy.description = description;
            copy.coverUrl = coverUrl;
            copy.isMovie = isMovie;
            copy.seasonNr = seasonNr;
            copy.episodeNr = episodeNr;
            return copy;
        }

        public override string ToString()
        {
            // Example: title "Night" and year "2001" give "Night (2001)"; an empty year gives just
            // the title, and a null title then gives an empty string.
            return string.IsNullOrEmpty(year) ? (title ?? string.Empty) : (title + " (" + year + ")");
        }
    }
}
