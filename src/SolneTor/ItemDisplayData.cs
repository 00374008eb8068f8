using System.Windows.Media;
using System.Windows.Media.Imaging;
using GlobalPlayer;

namespace SolneTor
{
    /// <summary>
    /// The data the item display and the player show for the current item: headline, tags,
    /// picture and lyrics. Base of most list items and of the "living" display data that the tabs
    /// share for their current item.
    /// </summary>
    public class ItemDisplayData : PlayableItem
    {
        /// <summary>
        /// How a podcast episode is offered: played from the stream, being recorded, or recorded.
        /// </summary>
        public enum ePodcastType
        {
            streamed,
            RECORDING,
            recorded,

            RECORDED = recorded,
        }

        /// <summary>
        /// False only for the "no selection" item.
        /// </summary>
        protected bool isValidSelection = true;

        public bool IsValidSelection
        {
            get { return isValidSelection; }
        }

        private string headline = string.Empty;
        public string Headline
        {
            get { return headline; }
            set { setText(ref headline, value, "Headline"); }
        }

        protected string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { setText(ref title, value, "Title"); }
        }

        protected string artist = string.Empty;
        public string Artist
        {
            get { return artist; }
            set { setText(ref artist, value, "Artist"); }
        }

        protected string album = string.Empty;
        public string Album
        {
            get { return album; }
            set { setText(ref album, value, "Album"); }
        }

        private string genre = string.Empty;
        public string Genre
        {
            get { return genre; }
            set { setText(ref genre, value, "Genre"); }
        }

        protected string trackNumber = string.Empty;
        public string TrackNumber
        {
            get { return trackNumber; }
            set { setText(ref trackNumber, value, "TrackNumber"); }
        }

        private int year;
        public int Year
        {
            get { return year; }
            set
            {
                if (year != value)
                {
                    year = value;
                    Notify("Year");
                }
            }
        }

        private string lyrics = string.Empty;
        public string Lyrics
        {
            get { return lyrics; }
            set { setText(ref lyrics, value, "Lyrics"); }
        }

        private string primaryPicturePath;

        /// <summary>
        /// File path or URL of the picture; preferred over PrimaryPicture for the accent colours.
        /// </summary>
        public string PrimaryPicturePath
        {
            get { return primaryPicturePath; }
            set
            {
                if (primaryPicturePath != value)
                {
                    primaryPicturePath = value;
                    Notify("PrimaryPicturePath");
                }
            }
        }

        private ImageSource primaryPicture;

        /// <summary>
        /// The picture in memory (a captured video's thumbnail, a cover); WishItem loads its cover lazily.
        /// </summary>
        public virtual ImageSource PrimaryPicture
        {
            get { return primaryPicture; }
            set
            {
                if (!ReferenceEquals(primaryPicture, value))
                {
                    primaryPicture = value;
                    Notify("PrimaryPicture");
                }
            }
        }

        /// <summary>
        /// Web page or stream the item was recorded from.
        /// </summary>
        protected string sourceURL = string.Empty;
        public string SourceURL
        {
            get { return sourceURL; }
            set { setText(ref sourceURL, value, "SourceURL"); }
        }

        private int bitrate;

        /// <summary>
        /// Bits per second of the file or stream; 0 when unknown.
        /// </summary>
        public int Bitrate
        {
            get { return bitrate; }
            set
            {
                if (bitrate != value)
                {
                    bitrate = value;
                    Notify("Bitrate");
                }
            }
        }

        private string fileName = string.Empty;
        public string FileName
        {
            get { return fileName; }
            set { setText(ref fileName, value, "FileName"); }
        }

        private string mediaType = string.Empty;

        /// <summary>
        /// The file's format as shown ("MP3", "MP4").
        /// </summary>
        public string MediaType
        {
            get { return mediaType; }
            set { setText(ref mediaType, value, "MediaType"); }
        }

        private bool isReviewed;

        /// <summary>
        /// The user marked the file as checked in the organizer.
        /// </summary>
        public bool IsReviewed
        {
            get { return isReviewed; }
            set
            {
                if (isReviewed != value)
                {
                    isReviewed = value;
                    Notify("IsReviewed");
                }
            }
        }

        /// <summary>
        /// Callback of picture downloads: the loaded picture becomes the item's picture.
        /// </summary>
        protected void onPrimaryPictureDownloaded(BitmapImage image)
        {
            PrimaryPicture = image;
        }

        #region attached list row

        private PlayableItem attachedTabPlayingItem;

        /// <summary>
        /// The list row this data is shown for now.
        /// </summary>
        public PlayableItem AttachedTabPlayingItem
        {
            get { return attachedTabPlayingItem; }
        }

        /// <summary>
        /// Links a (new) list row to this data; the row takes over the play state.
        /// </summary>
        public virtual void setAttachedTabPlayingItem(PlayableItem item)
        {
            attachedTabPlayingItem = item;
            if (item != null && !ReferenceEquals(item, this))
                item.IsPlaying = IsPlaying;
        }

        /// <summary>
        /// The play state is passed on to the attached row, so the list shows what plays.
        /// </summary>
        protected override void onPlayingStateChanged()
        {
            base.onPlayingStateChanged();
            if (attachedTabPlayingItem != null && !ReferenceEquals(attachedTabPlayingItem, this))
                attachedTabPlayingItem.IsPlaying = IsPlaying;
        }

        #endregion

        private void setText(ref string field, string value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                Notify(propertyName);
            }
        }
    }
}
