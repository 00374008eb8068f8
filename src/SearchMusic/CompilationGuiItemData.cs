/*
 * Represents one compilation entry in search results: either a real compilation built from server
 * data, with a cover loaded through CachedImage, or a special entry for similar-to, genre or
 * radio-history proposals, whose text comes from GUI string resources. A static constructor reads
 * the shared resources once, and every special-item constructor reuses them. CompilationImage
 * prefers the downloaded cover and falls back to a local placeholder. A property-change hook tells
 * bindings when the cover arrives. Wishlist support is switched off for special entries, and
 * getProposal turns an entry back into a CompilationProposal.
 */
namespace SearchMusic
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using IxroVex.Utils;

    using jData.media;

    using ManagedInterfaces;

    using NewArtistBrowser;

    using BelsaTra.ArtistBrowser;
    using BelsaTra.Utils;

    using Wishlist;

    public class CompilationGuiItemData : SearchAlbumData, IWishableItem
    {
        
        private static string SpecialCompilationItems_NormalText = string.Empty;
        private static BitmapImage SpecialCompilationItems_NormalImage = null;

        private static string SpecialCompilationItems_RadioStationsTextFormat = string.Empty;
        private static BitmapImage SpecialCompilationItems_RadioStationsImage = null;

        static CompilationGuiItemData()
        {
            // These values are stored as static class members, because then the resources only need to be read once.
            // Otherwise, they are re-read with every CompilationGuiItemData constructor.
            initSpecialCompilationItemsResources();
        }

        /// <summary>
        /// Public, so the cached resource strings and images can be read again later. Both image
        /// fields are read from the same placeholder resource key.
        /// </summary>
        public static void initSpecialCompilationItemsResources()
        {
            SpecialCompilationItems_NormalText = GUIUtils.GetStringResource("SpecialCompilation_Item_Text");
            SpecialCompilationItems_NormalImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;

            SpecialCompilationItems_RadioStationsTextFormat = GUIUtils.GetStringResource("TasteMusic_Option_Radioselection_DisplayFormatText");
            SpecialCompilationItems_RadioStationsImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
        }

                
        private string itemUid = string.Empty;
        private string displayedText = string.Empty;

        private CompilationProposal.eSpecialItemType specialCompilationItemType;
        private ImageSource localCompilationImage;

        /// <summary>
        /// Artist is left blank, and the year string goes through the YearAsString setter, which
        /// parses it. setAlbumCover is virtual, so this call runs the override below, which also
        /// subscribes to the cover's change events.
        /// </summary>
        public CompilationGuiItemData(Compilation compilationData)
        {
            this.Album = compilationData.compilation;
            this.itemUid = compilationData.compilationUID;
            this.setAlbumCover(compilationData.coverUrl);
            this.Artist = string.Empty;
            this.YearAsString = compilationData.year;
        }

        public bool IsSpecialCompilationItem
        {
            get
            {
                return this.specialCompilationItemType != CompilationProposal.eSpecialItemType.normal_album;
            }
        }
        /// <summary>
        /// The switch has no default branch, so any other item type keeps an empty displayedText
        /// and no local image. For radio history, textParam fills the resource format string, and a
        /// null textParam formats as empty text.
        /// </summary>
        public CompilationGuiItemData(CompilationProposal.eSpecialItemType specialItemType, string specialItemUid, string textParam = null)
        {
            this.specialCompilationItemType = specialItemType;
            this.itemUid = specialItemUid;

            switch (specialItemType)
            {
                case CompilationProposal.eSpecialItemType.special_similarTo:
                case CompilationProposal.eSpecialItemType.special_genre:
                    this.displayedText = SpecialCompilationItems_NormalText;
                    this.localCompilationImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
                    break;
                case CompilationProposal.eSpecialItemType.special_radioHistory:
                    this.displayedText = string.Format(SpecialCompilationItems_RadioStationsTextFormat, textParam);
                    this.localCompilationImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
                    break;
            }

            // The display text doubles as the album name, so list bindings that show Album show
            // the special label.
            this.Album = this.displayedText;
        }

        /// <summary>
        /// While a cover is still downloading, AlbumCover exists but its Image is null, so the
        /// placeholder is shown until the image arrives.
        /// </summary>
        public ImageSource CompilationImage
        {
            get
            {
                if (this.AlbumCover != null && this.AlbumCover.Image != null)
                {
                    return this.AlbumCover.Image;
                }
                return this.localCompilationImage;
            }
        }

        public string ItemUid
        {
            get { return this.itemUid; }
        }

        /// <summary>
        /// An empty url leaves AlbumCover unset, and CompilationImage then returns the local image.
        /// The notification is raised right after the new CachedImage is assigned, so bindings pick
        /// up a cover that is already loaded. The subscription catches a cover that loads later.
        /// </summary>
        protected override void setAlbumCover(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                this.AlbumCover = new CachedImage(url, also_create_16_9_ratio: false);
                this.Notify("CompilationImage");
                this.AlbumCover.PropertyChanged += this.onAlbumCoverPropertyChangedEventHandler;
            }
        }

        /// <summary>
        /// Unsubscribes after the first non-null image, so only one extra CompilationImage
        /// notification is raised for each cover.
        /// </summary>
        private void onAlbumCoverPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("Image".Equals(e.PropertyName) && (this.AlbumCover.Image != null))
            {
                this.AlbumCover.PropertyChanged -= this.onAlbumCoverPropertyChangedEventHandler;
                this.Notify("CompilationImage");
            }
        }

        public CompilationProposal getProposal()
        {
            // The description argument is always passed as an empty string; only the uid, text and
            // item type go back into the proposal.
            return new CompilationProposal(this.itemUid, this.displayedText, string.Empty, this.specialCompilationItemType);
        }

        #region implementation of IWishableItem

        bool IWishableItem.isWished()
        {
            // Special entries always report not wished, whatever the stored flag holds.
            return !this.IsSpecialCompilationItem && base.IsWished;
        }

        void IWishableItem.setWished(bool wished)
        {
            // Requests on special entries are ignored, so their wish flag never changes through
            // this interface.
            if (!this.IsSpecialCompilationItem)
            {
                this.IsWished = wished;
            }
        }

        private BaseWish wishItem = null;
        BaseWish IWishableItem.getWishItem()
        {
            // The wish is created on first request and cached; special entries never get one and
            // return null.
            if (this.wishItem == null && !this.IsSpecialCompilationItem)
            {
                this.wishItem = new CompilationWish(this.itemUid, this.Album);
            }
            return this.wishItem;
        }

        #endregion
    }
}
