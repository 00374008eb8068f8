/*
 * Models one album in search results, either a single album of an artist or an "all albums" entry
 * for the artist. The constructor used decides which, through IsAllAlbum. Covers are held as
 * CachedImage with change notification. The year string is normalised and parsed into Year.
 * Wishlist support creates an artist wish or an album wish on first request. For artist-track
 * proposals, the cover comes from artist data that is fetched asynchronously and applied on the UI
 * dispatcher.
 */
namespace SearchMusic
{
    using System;

    using IxroVex;
    using IxroVex.Utils;

    using jData.media;

    using ManagedInterfaces;

    using BelsaTra.ArtistBrowser;
    using BelsaTra.Utils;

    using Wishlist;

    public class SearchAlbumData : SearchItemBase, IWishableItem
    {
        /// <summary>
        /// Lets subclasses such as CompilationGuiItemData set the fields themselves.
        /// </summary>
        protected SearchAlbumData()
        {
        }

        public SearchAlbumData(Album albumData, string artistName, string artistUid)
        {
            this.IsAllAlbum = false;
            this.Album = albumData.name;
            this.albumUID = albumData.albumUID;
            this.setAlbumCover(albumData.coverUrl);
            this.YearAsString = albumData.year;

            this.Artist = artistName;
            this.ArtistUID = artistUid;
        }

        /// <summary>
        /// Builds the "all albums" entry. The cover source depends on the proposal subtype: an
        /// ArtistProposal carries a cover URL, an ArtistTrackProposal needs an asynchronous artist
        /// lookup by name, and any other subtype gets no cover.
        /// </summary>
        public SearchAlbumData(SearchProposalItem artist)
        {
            this.IsAllAlbum = true;
            this.YearAsString = string.Empty;
            this.ArtistUID = artist.ArtistUid;
            this.Artist = artist.ArtistName;
            if (artist is ArtistProposal)
            {
                this.setAlbumCover((artist as ArtistProposal).CoverUrl);
            }
            else if(artist is ArtistTrackProposal)
            {
                NewArtistBrowser.ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistDataByName_Asynchronously(artist.ArtistName, this.onArtistDataReceivedFromServer);
            }
            else
            {
                this.AlbumCover = null;
            }
        }

        private void onArtistDataReceivedFromServer(NewArtistBrowser.ArtistData artistData)
        {
            // setAlbumCover assigns a property that raises change notifications, so it is posted
            // to the UI dispatcher rather than run on the callback's thread.
            UIDispatcher.BeginInvoke(() =>
            {
                setAlbumCover(artistData.ImageUriString);
            });
        }
        
        public bool IsAllAlbum { get; protected set; }
        
        private string albumUID = string.Empty;
        public string getAlbumUID()
        {
            return this.albumUID;
        }

        public string ArtistUID { get; private set; }

        private CachedImage albumCover;

        public CachedImage AlbumCover
        {
            get
            {
                return this.albumCover;
            }

            protected set
            {
                this.SetAndNotify(ref this.albumCover, value, "AlbumCover");
            }
        }

        private string yearAsString = string.Empty;
        /// <summary>
        /// Numeric input is stored in canonical form: " 0042" parses to 42 and is kept as "42" with
        /// Year 42. Input that is not numeric, such as "199x", is kept trimmed with Year 0. Null or
        /// empty input gives an empty string and Year 0.
        /// </summary>
        public string YearAsString
        {
            get
            {
                return this.yearAsString;
            }

            protected set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.yearAsString = string.Empty;
                    this.Year = 0;
                }
                else
                {
                    int yearFromString;
                    if(int.TryParse(value, out yearFromString))
                    {
                        this.yearAsString = yearFromString.ToString();
                        this.Year = yearFromString;
                    }
                    else
                    {
                        this.yearAsString = value.Trim();
                        this.Year = 0;
                    }
                }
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

        private BaseWish wishItem = null;
        BaseWish IWishableItem.getWishItem()
        {
            // Created once and cached. An "all albums" entry wishes for the whole artist by
            // ArtistUID, and a single album wishes for that album by its uid.
            if (wishItem == null)
            {
                if(this.IsAllAlbum)
                {
                    wishItem = new ArtistWish(ArtistUID, Artist);
                }
                else
                {
                    wishItem = new ArtistAlbumWish(albumUID, Artist, Album);
                }
            }
            return wishItem;
        }

        /// <summary>
        /// An empty url leaves the current cover unchanged. Subclasses override this to hook into
        /// cover loading.
        /// </summary>
        protected virtual void setAlbumCover(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                this.AlbumCover = new CachedImage(url, also_create_16_9_ratio: false);
            }
        }
    }
}
