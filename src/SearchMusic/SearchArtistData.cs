/*
 * Provides two artist items for search screens. ArtistDataForTrackSearch wraps an Artist from a
 * track search, with a trimmed name and a lazily created ArtistWish. SearchArtistGUIData starts
 * from full ArtistData or from just a name. The first read of SearchArtistImage starts loading: if
 * data is missing, it is fetched by name on the UI dispatcher, bindings are told that the name and
 * strength changed, and the image download follows. The download callback stores the image and
 * notifies its binding.
 */
namespace SearchMusic
{
    using System;
    using System.Windows.Media.Imaging;

    using IxroVex;

    using jData.media;

    using ManagedInterfaces;

    using NewArtistBrowser;

    using BelsaTra;
    using BelsaTra.Utils;

    using Wishlist;

    public class ArtistDataForTrackSearch : SearchMusicGroupBase, IWishableItem
    {
        public ArtistDataForTrackSearch(Artist artist)
            : base(artist, false, false)
        {
            // A null or empty artist name becomes an empty string; any other name is trimmed.
            this.Artist = string.IsNullOrEmpty(artist.artist) ? string.Empty : artist.artist.Trim();
            this.artistUid = artist.artistUID;
        }

        public override string ToString()
        {
            return "SearchArtist[" + this.Artist + "]";
        }

        bool IWishableItem.isWished()
        {
            return this.IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            this.IsWished = wished;
        }
        
        private ArtistWish artistWish = null;
        private string artistUid = string.Empty;
        BaseWish IWishableItem.getWishItem()
        {
            if(artistWish == null)
            {
                artistWish = new ArtistWish(artistUid, Artist);
            }
            return this.artistWish;
        }
    }

    public class SearchArtistGUIData : SearchItemBase, IWishableItem
    {
        public SearchArtistGUIData()
        {
        }

        /// <summary>
        /// Data is already present, so the lazy lookup is switched off and only the image download
        /// remains.
        /// </summary>
        public SearchArtistGUIData(ArtistData artistData)
        {
            this.requestArtistData = false;
            this.artistData = artistData;
        }

        /// <summary>
        /// Only a name is known; getArtistData_Synch later looks up the full data with it.
        /// </summary>
        public SearchArtistGUIData(string artistName)
        {
            this.localArtistName = artistName;
        }

        public bool isSameArtist(TormeraConcept_Artist concept)
        {
			// A match on either uid or name is enough. string.Compare is case-sensitive and uses
			// the current culture.
			return string.Compare(this.ArtistUID, concept.ArtistUid) == 0 || string.Compare(this.SearchArtistName, concept.ArtistName) == 0;
        }

        public bool ShowStrengthInfo { get; private set; }
        public bool ShowWishedInfo { get; private set; }

        /// <summary>
        /// Empty until artist data is present, which also affects wishes created before the lookup
        /// finishes.
        /// </summary>
        public string ArtistUID
        {
            get
            {
                if (this.artistData == null)
                {
                    return string.Empty;
                }
                return this.artistData.ArtistUID;
            }
        }

        public double ArtistStrength
        {
            get
            {
                if (this.artistData == null)
                {
                    return 0.0;
                }
                return this.artistData.OriginalWeight;
            }
        }

        private ArtistData artistData = null;
        public bool tempFlag_DontGenerateTormeraConcept = false;

        private bool requestArtistData = true;
        private string localArtistName = string.Empty;
        public string SearchArtistName
        {
            get
            {
                if (this.artistData == null)
                {
                    return this.localArtistName;
                }
                return this.artistData.ArtistName;
            }
        }

        /// <summary>
        /// Blocks while the provider looks up the artist by localArtistName. The result is cached,
        /// so later calls return it without a new lookup unless the lookup returned null.
        /// </summary>
        public ArtistData getArtistData_Synch()
        {
            if (this.artistData == null)
            {
                this.artistData = ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistDataByName_Synch(this.localArtistName, null);
            }

            return this.artistData;
        }

        private BitmapImage artistImage = null;
        private bool requestImage = true;

        /// <summary>
        /// The getter starts loading only on its first read, guarded by requestImage. It returns
        /// null until onImageDownloaded supplies the picture.
        /// </summary>
        public BitmapImage SearchArtistImage
        {
            get
            {
                // One time initialization of image:
                if (this.requestImage)
                {
                    this.requestImage = false;
                    if (this.artistData == null)
                    {
                        if (this.requestArtistData)
                        {
                            this.requestArtistData = false;
                            // The lookup is queued on the dispatcher instead of running inside the
                            // getter, so a binding read does not wait for the synchronous lookup.
                            UIDispatcher.Dispatcher.BeginInvoke(new Action(this.requestArtistDataAsync), new object[] { });
                        }
                    }
                    else
                    {
                        this.artistData.downloadArtistImage(this.onImageDownloaded);
                    }
                }
                return artistImage;
            }
        }

        /// <summary>
        /// SearchArtistName and ArtistStrength both read from artistData, so they are re-announced
        /// once it is filled. The image download starts only after that.
        /// </summary>
        private void requestArtistDataAsync()
        {
            this.getArtistData_Synch();

            // Worth notifying all bindings involved, because the AT GUI wants to use them
            this.Notify("SearchArtistName");
            this.Notify("ArtistStrength");

            this.artistData.downloadArtistImage(this.onImageDownloaded);
        }

        private void onImageDownloaded(BitmapImage image)
        {
            // A notification is raised only when the image reference actually changes.
            if(this.artistImage != image)
            {
                this.artistImage = image;
                this.Notify("SearchArtistImage");
            }
        }
        

        

        bool IWishableItem.isWished()
        {
            return this.IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            this.IsWished = wished;
        }
        
        private ArtistWish artistWish = null;
        BaseWish IWishableItem.getWishItem()
        {
            // Cached on first request. If that happens before artist data is loaded, the wish
            // holds an empty uid and the local name.
            if (this.artistWish == null)
            {
                this.artistWish = new ArtistWish(this.ArtistUID, this.SearchArtistName);
            }
            return this.artistWish;
        }
    }
}
