/*
 * Holds the bindable state behind a music search view and its wishlist-browser variant: result
 * rows, albums, wish selections, toolbar flags and context menu switches, with each setter raising
 * change notifications through SetAndNotify. The constructor registers the instance with the
 * shared CommonSearchAndWishesDataModel and seeds its flags from CSearchMusicConfig. Several
 * setters write their value back to that config only when it actually changed. The wishable-item
 * queries combine the shared top collections with the local rows, and the simple-view rebuilds cut
 * those shared lists down to a size limit and append a more button. Every instance is kept in a
 * static list so that a sort-order change spreads to all the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ManagedInterfaces;
using ManagedConfig;

using BelsaTra.Utils;
using jData.media;

using IxroVex;
using IxroVex.TormeraServerAPI;

using System.Windows;
using BelsaTra;
using IxroVex.Utils;
using System.Collections;

using Wishlist;
using System.Collections.Concurrent;
using System.Windows.Automation;


namespace SearchMusic
{
    public abstract class SearchMusicDataModelBase : BindableObject, ISearchDataModel
    {
        /// <summary>
        /// Size limits for the three simple-view lists, read by rebuildSimpleViewLists. They are
        /// public fields set from outside; a value of zero or less yields an empty list.
        /// </summary>
        public int MaxNrItems_OwnArtists_List;
        public int MaxNrItems_TopArtists_List;
        public int MaxNrItems_TopChart_List;
        
        /// <summary>
        /// Entries appended as the final row when the matching shared list is longer than its
        /// limit; they are added as they stand.
        /// </summary>
        public SearchArtistGUIData_MoreButton TopCharts_MoreBtn;
        public SearchArtistGUIData_MoreButton TopArtists_MoreBtn;
        public SearchArtistGUIData_MoreButton OwnArtists_MoreBtn;

        /// <summary>
        /// Each constructed instance is added here, and updateHitFlagInOtherInstances walks this
        /// list to keep every instance on the same sort order.
        /// </summary>
        static List<SearchMusicDataModelBase> allInstances = new List<SearchMusicDataModelBase>();

        public SearchMusicDataModelBase( bool isInSearchMusicTab )
        {
            // Registering with the shared singleton comes first, because the wishable-item queries
            // and simple-view rebuilds read its top collections and compilations.
            CommonSW = CommonSearchAndWishesDataModel.Instance;
            CommonSW.addOwner( this );

            this.isInSearchMusicTab = isInSearchMusicTab;

            MusicUniverseDataModel = new IxroVex.MusicUniverseDataModel();

            // Toolbar flags start from the persisted config values, and the matching setters write
            // later changes back.
            isRankedViewAutoplayEnabled = CSearchMusicConfig.Instance.IsRankedViewAutoplayEnabled;
            isBest_or_All = CSearchMusicConfig.Instance.IsBestOnly;
            // The config stores only a hit-order flag: true maps to byPopularity and false to
            // byTitleAZ.
            currentSearchResultsSortMethod = CSearchMusicConfig.Instance.IsHitOrder ? SearchResultsSortMethod.byPopularity : SearchResultsSortMethod.byTitleAZ;
            ShowResultList = true;
            DoNotStartAutoPlay = false;

            SimpleViewCollections = new ArtistAndChartCollections( false );

            // A stored Karaoke filter is rewritten to Audio in the config itself before it is
            // read, so a new instance does not start in karaoke mode.
            if( CSearchMusicConfig.Instance.MusicClipsTypeFilter == (int)MediaTypes.Karaoke )
            {
                CSearchMusicConfig.Instance.MusicClipsTypeFilter = (int)MediaTypes.Audio;
            }
            // SafeCast turns the stored int into a MediaTypes value, with Audio as the fallback.
            // Assigning through the property also writes the value back to config if it differs
            // from the default field value.
            SearchMediaType = EnumUtil<MediaTypes>.SafeCast( CSearchMusicConfig.Instance.MusicClipsTypeFilter, MediaTypes.Audio );
            allInstances.Add( this );
        }


        /// <summary>
        /// Hook with an empty body here; onSelectedTabChanged calls it with true, so a derived view
        /// returns to its normal layout on every tab switch.
        /// </summary>
        public virtual void switchNormalView( bool toNormalView ) { }


        public static string DefaulSearchBtnText_for_Search_ChartsTab = null;

        void ISearchDataModel.onSelectedTabChanged()
        {
            switchNormalView( true );
        }

        private bool isInSearchMusicTab = true;


        public MusicUniverseDataModel MusicUniverseDataModel { get; private set; }

        #region Tormera.Zoom BindableObject
        
            private IxroVex.Utils.CachedImage firstArtistCover;
            public IxroVex.Utils.CachedImage FirstArtistCover
            {
                get { return firstArtistCover; }
                set
                {
                    SetAndNotify( ref firstArtistCover, value );
                }
            }

            private bool isSearchButtonEnabled = true;
            public bool IsSearchButtonEnabled
            {
                get { return isSearchButtonEnabled; }
                set
                {
                    SetAndNotify( ref isSearchButtonEnabled, value );
                }
            }
            
            private string currentArtist_TwitterUrl = string.Empty;
            private string currentArtist_FacebookUrl = string.Empty;


        /// <summary>
        /// A null or empty uid clears both links. Otherwise a single lookup returns the pair, and
        /// its Key becomes the Twitter link while its Value becomes the Facebook link.
        /// </summary>
        public void refreshNewsData( string artistUid )
        {
            if( string.IsNullOrEmpty(artistUid) )
            {
                CurrentArtist_TwitterUrl = string.Empty;
                CurrentArtist_FacebookUrl = string.Empty;
                return;
            }
            KeyValuePair<string, string> newsData = StaticInfoAPI.GetArtistTwitterAndFacebook( artistUid );
            CurrentArtist_TwitterUrl = newsData.Key;
            CurrentArtist_FacebookUrl = newsData.Value;
        }

        public string CurrentArtist_TwitterUrl
        {
            get { return currentArtist_TwitterUrl; }
            set
            {
                SetAndNotify( ref currentArtist_TwitterUrl, value );
            }
        }

        public string CurrentArtist_FacebookUrl
        {
            get { return currentArtist_FacebookUrl; }
            set
            {
                SetAndNotify( ref currentArtist_FacebookUrl, value );
            }
        }

        public CommonSearchAndWishesDataModel CommonSW { get; private set; }
        public ArtistAndChartCollections SimpleViewCollections { get; private set; }

        #region Track List  e.g. for Top Songs
        //========================================


        private System.Collections.ObjectModel.ObservableCollection<object> tracksAndSearchResults = new System.Collections.ObjectModel.ObservableCollection<object>();
        private bool isKeyboardFocusInWishableElements;

        public bool IsKeyboardFocusInWishableElements
        {
            get { return isKeyboardFocusInWishableElements; }
            set
            {
                SetAndNotify( ref isKeyboardFocusInWishableElements, value );
            }
        }


        /// <summary>
        /// Raises a change for CurrentSelectedWishableItems without replacing the list, so bindings
        /// built from it, such as the wish button caption, re-evaluate after the selected items
        /// themselves changed.
        /// </summary>
        public void updateWishButtonCaption()
        {
            Notify( "CurrentSelectedWishableItems" ); //> refresh also button caption 
        }

        private List<IWishableItem> currentSelectedWishableItems = new List<IWishableItem>();

        public List<IWishableItem> CurrentSelectedWishableItems
        {
            get { return currentSelectedWishableItems; }
            private set
            {
                SetAndNotify( ref currentSelectedWishableItems, value );
            }
        }


        /// <summary>
        /// A null argument becomes an empty list, which keeps the Count read in
        /// IsWish_UnWishBtn_Enabled valid. That property has no field of its own, so its change has
        /// to be raised by hand here.
        /// </summary>
        public void setCurrentSelectedWishableItems( List<IWishableItem> wishableItems )
        {
            CurrentSelectedWishableItems = wishableItems ?? new List<IWishableItem>();
            Notify("IsWish_UnWishBtn_Enabled");
        }


        public bool IsWish_UnWishBtn_Enabled
        {
            get
            {
                return currentSelectedWishableItems.Count > 0;
            }
        }

        /// <summary>
        /// Collects the artist-like entries: shared own and top artists, the current artist's 'all'
        /// albums and top-hit rows. In the search tab, but not in the wishlist browser, the artist
        /// rows of a track search are added too. Concat and Where are deferred, so rows are read
        /// when the result is enumerated.
        /// </summary>
        public IEnumerable<IWishableItem> getAllWishableArtists()
        {
            IEnumerable<IWishableItem> artists = CommonSW.TopCollections.Own_Artists.Cast<IWishableItem>().Concat( CommonSW.TopCollections.Top_Artists ).Concat( CurrentAlbums.Where( album => album.IsAllAlbum ) ).Concat( TracksAndSearchResults.OfType<ListView_TopHitsItem>() );
            if( IsWishlistBrowser )
                return artists;
            else
                return artists.Concat( TracksAndSearchResults.OfType<ArtistDataForTrackSearch>() );
        }

        /// <summary>
        /// Albums are the shared compilations, the current albums that are not the 'all' album, and
        /// WishesArtistBrowserTrack rows. Because of the IsAllAlbum split, each entry of
        /// CurrentAlbums lands in exactly one of the artist and album results.
        /// </summary>
        public IEnumerable<IWishableItem> getAllWishableAlbums()
        {
            return CommonSW.CurrentCompilations.Cast<IWishableItem>()
                .Concat( CurrentAlbums.Where( album => !album.IsAllAlbum ) )
                .Concat( TracksAndSearchResults.OfType<WishesArtistBrowserTrack>() );
        }

        /// <summary>
        /// Get all songs displayed in the list view (simpel search view)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IWishableItem> getAllWishableTracks()
        {
            // In the wishlist browser only WishesArtistBrowserTrack rows count as tracks.
            // Elsewhere, SearchResultData and SearchTrackData rows count, and they are kept only
            // if they implement IWishableItem.
            if( IsWishlistBrowser )
                return TracksAndSearchResults.OfType<WishesArtistBrowserTrack>();
            else
                return TracksAndSearchResults.Where( item => (item is SearchResultData) || (item is SearchTrackData) ).OfType<IWishableItem>();
        }


        /// <summary>
        /// Erhalt TracksAndSearchResults
        /// </summary>
        public ObservableCollection<object> TracksAndSearchResults
        {
            get { return tracksAndSearchResults; }
            set
            {
                // A null value is ignored, so once set through here the collection reference stays
                // non-null.
                if( value != null )
                {
                    SetAndNotify( ref tracksAndSearchResults, value );
                }
            }
        }

        //================  Hack to update ListView ================
        // The reason is that adding new elements did not update the list view   
        // This function elegantly replaces a collection to refresh all items 
        //=========================================================
        public void UpdateItems()
        {
            // The same item objects are copied into a new collection. Assigning it through the
            // property raises a change for the new reference, and that change makes bound lists
            // rebind.
            System.Collections.ObjectModel.ObservableCollection<object> newList = new ObservableCollection<object>();
            foreach( var item in TracksAndSearchResults )
                newList.Add( item );
            TracksAndSearchResults = newList;
        }


        public virtual void clearSearchDataModel( bool alsoClearAlbums )
        {
            if( TracksAndSearchResults != null ) TracksAndSearchResults.Clear();
            // A new list is assigned instead of clearing the old one, so the property setter
            // raises a change for bound album views.
            if( alsoClearAlbums ) CurrentAlbums = new List<SearchAlbumData>();
        }

        private bool isSearching;
        public bool IsSearching
        {
            get { return isSearching; }
            set
            {
                SetAndNotify( ref isSearching, value );
            }
        }

        private bool isAlbumsViewModeText;
        public bool IsAlbumsViewModeText
        {
            get { return isAlbumsViewModeText; }
            set
            {
                SetAndNotify( ref isAlbumsViewModeText, value );
            }
        }

        /// <summary>
        /// Reads the field rather than SearchMediaType, so the Audio override in that getter does
        /// not apply here. Only Video and Karaoke count as non-music.
        /// </summary>
        public bool isMusicTracks()
        {
            switch( searchMediaType )
            {
                case MediaTypes.Video:
                case MediaTypes.Karaoke:
                    return false;
            }
            return true;
        }


        private MediaTypes searchMediaType;

        //########## SearchMediaType ########## Filter  ~ video/audio/karaoke #################################
        public MediaTypes SearchMediaType
        {
            get
            {
                // While this check passes, the getter reports Audio whatever is stored, but the
                // setter still stores and persists the requested type.
                if( TormeraInfo.Instance.isAnyLANVENEX_2018_Version() )
                    return MediaTypes.Audio;
                return searchMediaType;
            }
            set
            {
                // The config is written only when the value changed and the config instance
                // exists.
                if( SetAndNotify( ref searchMediaType, value ) && CSearchMusicConfig.Instance != null )
                {
                    CSearchMusicConfig.Instance.MusicClipsTypeFilter = (int)value;
                }
            }
        }



        public List<SearchAlbumData> CurrentAlbums
        {
            get { return currentAlbums; }
            set
            {
                if( value != null )
                {
                    SetAndNotify( ref currentAlbums, value );
                }
            }
        }

        private List<SearchAlbumData> currentAlbums = new List<SearchAlbumData>();

        SearchAlbumData currentSelectedAlbum;

        public SearchAlbumData CurrentSelectedAlbum
        {
            get { return currentSelectedAlbum; }
            set
            {
                // Both names are raised because IsSelectedAlbum_AllAlbum is derived from the
                // selected album.
                SetAndNotify( ref currentSelectedAlbum, value, "CurrentSelectedAlbum", "IsSelectedAlbum_AllAlbum" );
            }
        }

        public virtual bool IsSelectedAlbum_AllAlbum
        {
            get
            {
                if( CurrentSelectedAlbum == null ) return false;
                return CurrentSelectedAlbum.IsAllAlbum;
            }
        }


        private bool isVisualArtistBrowserVisible;
        public bool IsVisualArtistBrowserVisible
        {
            get { return isVisualArtistBrowserVisible; }
            set
            {
                // The value is persisted only on a real change, so setting the same value again
                // does not rewrite the config.
                if( SetAndNotify( ref isVisualArtistBrowserVisible, value ) )
                {
                    CSearchMusicConfig.Instance.IsSearchVABVisible = value;
                }
            }
        }
        private bool isVisualArtistBrowserEnabled = true;
        public bool IsVisualArtistBrowserEnabled
        {
            get { return isVisualArtistBrowserEnabled; }
            set
            {
                SetAndNotify( ref isVisualArtistBrowserEnabled, value );
            }
        }



        public bool DoNotStartAutoPlay{ get;set;}
        public bool AutoPlayAfterDoubleClickFromMusicZoom { get; set; }


        // %Search Toolbar% Check for Ranked View Autoplay
        private bool isRankedViewAutoplayEnabled;

        private bool isSearchToolbarLayout2Lines;
        public bool IsSearchToolbarLayout2Lines
        {
            get { return isSearchToolbarLayout2Lines; }
            set
            {
                SetAndNotify( ref isSearchToolbarLayout2Lines, value );
            }
        }

        // %Search Toolbar% Hit/ All Songs Check
        private bool isBest_or_All;
        public bool IsBest_or_All
        {
            get { return isBest_or_All; }
            set
            {
                SetAndNotify( ref isBest_or_All, value );
            }
        }

        SearchResultsSortMethod currentSearchResultsSortMethod = SearchResultsSortMethod.byTitleAZ;
        public SearchResultsSortMethod CurrentSearchResultsSortMethod
        {
            get { return currentSearchResultsSortMethod; }
            set
            {
                // On a change, the config keeps only whether the order is byPopularity, and then
                // every other instance is given the same order. Each of those setters repeats this
                // block only when SetAndNotify reports a change for it, so instances that already
                // hold the order end the chain.
                if(SetAndNotify( ref currentSearchResultsSortMethod, value ))
                {
                    CSearchMusicConfig.Instance.IsHitOrder = (value == SearchResultsSortMethod.byPopularity);
                    updateHitFlagInOtherInstances(this, value);
                }
            }
        }

        /// <summary>
        /// Skips the caller, whose value is already set. For example, with three instances, a
        /// change on the first one sets the second and the third.
        /// </summary>
        static void updateHitFlagInOtherInstances(SearchMusicDataModelBase caller,
                                                  SearchResultsSortMethod  order)
        {
            foreach (SearchMusicDataModelBase manager in allInstances)
            {
                if (caller != manager)
                    manager.CurrentSearchResultsSortMethod = order;
            }
        }

        public bool IsRankedViewAutoplayEnabled
        {
            get { return isRankedViewAutoplayEnabled; }
            set
            {
                // As with the other persisted flags, the config is written only when the value
                // changed.
                if( SetAndNotify( ref isRankedViewAutoplayEnabled, value ) )
                {
                    CSearchMusicConfig.Instance.IsRankedViewAutoplayEnabled = isRankedViewAutoplayEnabled;
                }
            }
        }

        //==============================================================================
        // GUI selections
        //==============================================================================

        public string SafeGetAlbumUID()
        {
            // Yields the selected album's UID only while the shared search proposal is an
            // ArtistProposal and an album is selected. Any other case, or a null UID, gives an
            // empty string, so callers never receive null.
            string currentAlbumUid = null;

            if( ( CommonSW.CurrentSearchProposal as BelsaTra.ArtistBrowser.ArtistProposal ) != null && 
                CurrentSelectedAlbum != null )
                currentAlbumUid = CurrentSelectedAlbum.getAlbumUID();

            return currentAlbumUid ?? string.Empty;
        }

        //==============================================================================
        // Context Menu
        //==============================================================================

        public bool IsWishlistBrowser { get { return !isInSearchMusicTab; } }


        /// <summary>
        /// Each context menu entry has a separate Visible and Enabled pair that callers set
        /// independently; these setters store the value and notify.
        /// </summary>
        private bool menuItemPutOnWishlistVisible;
        public bool MenuItemPutOnWishlistVisible
        {
            get { return menuItemPutOnWishlistVisible; }
            set
            {
                SetAndNotify( ref menuItemPutOnWishlistVisible, value );
            }
        }

        private bool menuItemPutOnWishlistEnabled;
        public bool MenuItemPutOnWishlistEnabled
        {
            get { return menuItemPutOnWishlistEnabled; }
            set
            {
                SetAndNotify( ref menuItemPutOnWishlistEnabled, value );
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private object menuItemPutOnWishlistHeader = string.Empty;
        public object MenuItemPutOnWishlistHeader
        {
            get { return menuItemPutOnWishlistHeader; }
            set
            {
                SetAndNotify( ref menuItemPutOnWishlistHeader, value );
            }
        }


        private bool menuItemSearchForTrackVisible;
        public bool MenuItemSearchForTrackVisible
        {
            get { return menuItemSearchForTrackVisible; }
            set
            {
                SetAndNotify( ref menuItemSearchForTrackVisible, value );
            }
        }

        private bool menuItemSearchForTrackEnabled;
        public bool MenuItemSearchForTrackEnabled
        {
            get { return menuItemSearchForTrackEnabled; }
            set
            {
                SetAndNotify( ref menuItemSearchForTrackEnabled, value );
            }
        }


        private bool menuItemSearchForThisArtistEnabled;

        public bool MenuItemSearchForThisArtistEnabled
        {
            get { return menuItemSearchForThisArtistEnabled; }
            set
            {
                SetAndNotify( ref menuItemSearchForThisArtistEnabled, value );
            }
        }

        private bool menuItemSearchForThisArtistVisible;
        public bool MenuItemSearchForThisArtistVisible
        {
            get { return menuItemSearchForThisArtistVisible; }
            set
            {
                SetAndNotify( ref menuItemSearchForThisArtistVisible, value );
            }
        }



        private bool menuItemTopSongSimilarSearchEnabled;
        public bool MenuItemTopSongSimilarSearchEnabled
        {
            get { return menuItemTopSongSimilarSearchEnabled; }
            set
            {
                SetAndNotify( ref menuItemTopSongSimilarSearchEnabled, value );
            }
        }

        private bool menuItemTopSongSimilarSearchVisible;
        public bool MenuItemTopSongSimilarSearchVisible
        {
            get { return menuItemTopSongSimilarSearchVisible; }
            set
            {
                SetAndNotify( ref menuItemTopSongSimilarSearchVisible, value );
            }
        }



        private bool menuItemSearchSimilarArtistEnabled;
        public bool MenuItemSearchSimilarArtistEnabled
        {
            get { return menuItemSearchSimilarArtistEnabled; }
            set
            {
                SetAndNotify( ref menuItemSearchSimilarArtistEnabled, value );
            }
        }
        
        private bool menuItemSearchSimilarArtistVisible;
        public bool MenuItemSearchSimilarArtistVisible
        {
            get { return menuItemSearchSimilarArtistVisible; }
            set
            {
                SetAndNotify( ref menuItemSearchSimilarArtistVisible, value );
            }
        }

        /// <summary>
        /// The base class answers true for every media type; derived models can override it.
        /// </summary>
        public virtual bool selectedMediaTypeAllowsAudioPlugins()
        {
            return true;
        }


        #endregion  end Track List   e.g. for Top Songs
        //========================================


        // to not dislocate the toolbar we need  a strong refernce for the text and not use the binding 
        // to the wishableItems becouse this will cause a relayout 
        private string searchBtnText_for_Search_ChartsTab;
        public virtual string SearchBtnText_for_Search_ChartsTab
        {
            get { return searchBtnText_for_Search_ChartsTab; }
            set
            {
                SetAndNotify( ref searchBtnText_for_Search_ChartsTab, value );
            }
        }


        private bool showResultList = true;
        public  bool ShowResultList
        {
            get { return showResultList; }
            set
            {
                SetAndNotify( ref showResultList, value );
            }
        }


        #endregion
        //####################  END Properties ################################################ 


        /// <summary>
        /// o r d e r   b y    h i t    o r    a l p h a b e t i c 
        /// </summary>

        #region sorting by Hits

        private List<SearchArtistGUIData> rebuildSimpleViewLists( int maxElements,   List<SearchArtistGUIData> source, SearchArtistGUIData_MoreButton moreButton)
        {
            // There are three cases. A limit of zero or less gives an empty list. A limit at or
            // above the source size gives a copy of the whole source. Otherwise the result is the
            // first limit-1 items plus the more button, which is exactly limit rows: with a limit
            // of 5 and 8 source items, it holds items 0 to 3 and the button. Every case returns a
            // new list, so the shared source is not aliased.
            List<SearchArtistGUIData> modifiedListWithMoreButton = null;
            if (maxElements <= 0)
            {
                modifiedListWithMoreButton = new List<SearchArtistGUIData>();
            }
            else
            if (maxElements >= source.Count)
            {
                modifiedListWithMoreButton = source.ToList(); // keep as there is

            }
            else
            {
                modifiedListWithMoreButton = source.GetRange(0, maxElements - 1);
                modifiedListWithMoreButton.Add( moreButton );
            }
            return modifiedListWithMoreButton;
        }

        public void rebuildTopArtists_SimpleView()
        {
            // Each rebuild reads the shared list from CommonSW.TopCollections and assigns a fresh
            // list to this instance's simple view, so instances with different limits each keep
            // their own cut.
            SimpleViewCollections.Top_Artists = rebuildSimpleViewLists( MaxNrItems_TopArtists_List, CommonSW.TopCollections.Top_Artists, TopArtists_MoreBtn);
        }

        public void rebuildOwnArtists_SimpleView()
        {
            SimpleViewCollections.Own_Artists = rebuildSimpleViewLists( MaxNrItems_OwnArtists_List,  CommonSW.TopCollections.Own_Artists, OwnArtists_MoreBtn );
        }

        public void rebuildTopCharts_SimpleView()
        {
            SimpleViewCollections.TopCharts = rebuildSimpleViewLists( MaxNrItems_TopChart_List, CommonSW.TopCollections.TopCharts, TopCharts_MoreBtn );
        }

        public void UpdateCompilations_for_SimpleView( CompilationResultSet resultList )
        {
            // Starts empty, so a null result set still clears the shared top charts.
            var compilations = new List<SearchArtistGUIData>();

            if (resultList != null)
            {
                foreach( Compilation lastValidHitList in resultList.data)
                {
                    SimpleViewCompilationGuiItem chart = new SimpleViewCompilationGuiItem( lastValidHitList );

                    // Passes each compilation's year and month, taken from its title, to the
                    // shared recentness option model.
                    CommonSW.MusicTasteOptionAndRecentnessOptionDM.UpdateCurrentChartDate( chart.ExtractYearMonthFromTitle() );

                    compilations.Add( chart );
                }
            }

            // Writes to the shared collections, so other owners of CommonSW see the new charts,
            // but only this instance's simple view is rebuilt here.
            CommonSW.TopCollections.TopCharts = compilations;

            rebuildTopCharts_SimpleView();
        }

        public List<SearchResultData> BuildSearchResultList( System.Collections.IList items )
        {
            // A set, so a result reached both directly and through a group or album is collected
            // only once.
            HashSet<SearchResultData> collectedResults = new HashSet<SearchResultData>();

            // Only SearchMusicItemBase entries are considered; other objects in the selection are
            // skipped.
            foreach( var item in items.OfType<SearchMusicItemBase>() )
            {
                var searchResult = item as SearchResultData;
                var group= item as SearchMusicGroupBase;
                var album = item as ListView_AlbumBase;

                if( searchResult != null )
                {
                    collectedResults.Add( searchResult );
                }
                else
                if( group != null )
                {
                    group.SearchResults.Where( s => s != null ).ToList()
                        .ForEach( s => collectedResults.Add( s ) );
                }
                else
                if( album != null )
                {
                    // An album row selects every SearchResultData that follows it in
                    // tracksAndSearchResults, up to the next album row with a different ID. With
                    // rows A1, s1, s2, A2, s3 and A1 selected, s1 and s2 are added and the scan
                    // stops at A2.
                    var albumID = album.ListItemData.itemID;

                    //> find the album in the list and add all following tracks 
                    bool albumFound = false;
                    foreach( var songItem in tracksAndSearchResults.OfType<SearchMusicItemBase>() )
                    {
                        if( songItem.ListItemData.itemID == albumID )
                        {
                            albumFound = true;
                            // Rows that carry the album's own ID are skipped rather than
                            // collected.
                            continue;
                        }
                        if( albumFound )
                        {
                            var songResult = songItem as SearchResultData;
                            var newAlbum = songItem as ListView_AlbumBase;

                            if( songResult != null )
                            {
                                collectedResults.Add( songResult );
                            }
                            else if( newAlbum != null && songItem.ListItemData.itemID != albumID )
                                break;
                        }
                    }
                }
            }
            return collectedResults.ToList();
        }

        #endregion

    }

}
