using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;
using Proposals = SearchMusic.Proposals;
using jData.media;
using ManagedInterfaces;
using Music;
using SearchMusic;
using Wishlist;

namespace IxroVex
{
    /// <summary>
    /// Business logic shared by the music search screens: it keeps the search data model, turns a
    /// chosen proposal into the right tab (search, charts, top artists) and a search, answers the
    /// proposals of the search boxes, marks shown items that are on the wishlist, and is the
    /// search tab's part of the Music area (IMusicChildBusinessLogic).
    /// </summary>
    public abstract class SearchBusinessLogicBase : IMusicChildBusinessLogic
    {
        protected readonly ITormeraInterfaces tormeraInterfaces;

        /// <summary>
        /// The proposal kinds the search asks the server for.
        /// </summary>
        protected Proposals requiredSearchProposalsTypes = Proposals.Artists | Proposals.Tracks;

        protected SearchBusinessLogicBase(ITormeraInterfaces tormeraInterfaces, SearchMusicDataModelBase dataModel)
        {
            this.tormeraInterfaces = tormeraInterfaces;
            DataModel = dataModel;
            OverviewBusinessLogic = new OverviewBusinessLogic();

            // The Music overview shows the search results as tiles.
            OverviewSynchronizer = new SearchResultsOverviewSynchronizer(dataModel);
            OverviewSynchronizer.SetOutputList(OverviewBusinessLogic.DataModel.Tracks);
            OverviewSynchronizer.SetAlbumsOutputList(OverviewBusinessLogic.DataModel.Albums);
            OverviewSynchronizer.IsRunning = true;
        }

        public SearchResultsOverviewSynchronizer OverviewSynchronizer { get; private set; }

        public SearchMusicDataModelBase DataModel { get; private set; }

        public OverviewBusinessLogic OverviewBusinessLogic { get; private set; }

        #region search
        public abstract bool isNormalView();
        public abstract void startSearchForCurrentProposal();
        public abstract void StopSearch(bool anotherSearchIsStarted);
        public abstract void refreshCurrentAlbumTracks();
        public abstract List<SearchPluginInfo> getPluginsForCurrentAudioVideoSettings();

        /// <summary>
        /// The part of starting a search that does not need the search plugins. Returns true when
        /// the proposal was dealt with here and no track search is to run: no valid proposal (the
        /// results are cleared), the special proposals (charts, own music, favourite lists) and
        /// genres, which are shown in the charts. An artist proposal also loads its albums and
        /// news first.
        /// </summary>
        protected bool startSearchForCurrentProposal_CommonCode()
        {
            var common = DataModel.CommonSW;
            SearchProposalItem proposal = common.CurrentSearchProposal;

            if (!common.hasValidSearchProposal() || proposal is NoMatchesFoundProposalItem)
            {
                StopSearch(false);
                DataModel.clearSearchDataModel(true);
                return true;
            }

            if (proposal is SpecialProposal_TopCharts)
            {
                common.SelectedTab = SearchTabType.Charts;
                common.onChartsProposal_TopChartsSelected();
                return true;
            }
            if (proposal is GenreProposal)
            {
                common.SelectedTab = SearchTabType.Charts;
                common.onSelectionDoneInSearchProposals_Charts(proposal);
                return true;
            }
            if (proposal is SpecialProposal_MyMusic || proposal is SpecialProposal_FavList)
            {
                // Shown by the own music / favourites views, not by a track search.
                StopSearch(false);
                DataModel.clearSearchDataModel(true);
                return true;
            }

            StopSearch(true);
            if (proposal is ArtistProposal)
            {
                loadAlbumsOfArtist(proposal);
                if (common.IsArtistTracksViewMode_News)
                    DataModel.refreshNewsData(proposal.ArtistUid);
            }
            return false;
        }

        /// <summary>
        /// Fills the album list of an artist: the "all albums" entry first, then the artist's
        /// albums from the catalogue. The previously selected album stays selected if the artist
        /// has it, otherwise the "all albums" entry is selected.
        /// </summary>
        private void loadAlbumsOfArtist(SearchProposalItem artistProposal)
        {
            string previousAlbumUid = DataModel.CurrentSelectedAlbum?.getAlbumUID();
            var albums = new List<SearchAlbumData> { new SearchAlbumData(artistProposal) };
            try
            {
                AlbumResultSet resultSet = ArtistBrowserAPI.getAlbumsOfArtist(artistProposal.ArtistUid, null);
                if (resultSet?.data != null)
                    albums.AddRange(resultSet.data.Where(a => a != null).Select(a => new SearchAlbumData(a, artistProposal.ArtistName, artistProposal.ArtistUid)));
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "SearchBusinessLogicBase.loadAlbumsOfArtist: " + ex.Message);
            }

            updateAddedItemsWishedState(albums, WishInformation.Instance.RetrieveWishedArtists_and_Albums());
            DataModel.CurrentAlbums = albums;
            DataModel.CurrentSelectedAlbum = albums.FirstOrDefault(a => !string.IsNullOrEmpty(previousAlbumUid) && a.getAlbumUID() == previousAlbumUid) ?? albums[0];
        }

        /// <summary>
        /// Results of a specific album get that album's name and year where they have none, so
        /// the player and the recordings carry them.
        /// </summary>
        protected void patchAlbumInformation(IList<SearchResultData> searchResults)
        {
            SearchAlbumData album = DataModel.CurrentSelectedAlbum;
            if (album == null || album.IsAllAlbum || searchResults == null)
                return;

            foreach (SearchResultData result in searchResults)
            {
                if (string.IsNullOrEmpty(result.Album))
                    result.Album = album.Album;
                if (result.Year == 0)
                    result.Year = album.Year;
            }
        }
        #endregion

        #region wishes
        /// <summary>
        /// Marks the item wished when its wish is on the current wishlist (artists and albums are
        /// looked up among the artist and album wishes, tracks among the track wishes).
        /// </summary>
        protected void updateItemWishedState(IWishableItem item)
        {
            if (item == null)
                return;
            BaseWish wish = item.getWishItem();
            IList<BaseWish> wishes = wish is TrackWish ? WishInformation.Instance.RetrieveWishedTracks() : WishInformation.Instance.RetrieveWishedArtists_and_Albums();
            item.setWished(isWished(wish, wishes));
        }

        /// <summary>
        /// Sets the wished state of each item from the given wishes.
        /// </summary>
        public static void updateAddedItemsWishedState(IEnumerable<IWishableItem> items, IList<BaseWish> wishes)
        {
            if (items == null)
                return;
            foreach (IWishableItem item in items)
            {
                if (item != null)
                    item.setWished(isWished(item.getWishItem(), wishes));
            }
        }

        public static bool isWished(BaseWish wish, IEnumerable<BaseWish> wishes)
        {
            return wish != null && wishes != null && wishes.Any(w => w != null && w.isSameWish(wish));
        }

        /// <summary>
        /// Re-reads the wished state of everything the screen shows, after the wishlist changed.
        /// </summary>
        public void updateAllShownItemsWishedState()
        {
            var artistsAndAlbums = WishInformation.Instance.RetrieveWishedArtists_and_Albums();
            updateAddedItemsWishedState(DataModel.getAllWishableArtists().ToList(), artistsAndAlbums);
            updateAddedItemsWishedState(DataModel.getAllWishableAlbums().ToList(), artistsAndAlbums);
            updateAddedItemsWishedState(DataModel.getAllWishableTracks().ToList(), WishInformation.Instance.RetrieveWishedTracks());
            DataModel.updateWishButtonCaption();
        }
        #endregion

        #region proposals
        /// <summary>
        /// Proposals for the text typed into a search box, of the kinds this search asks for plus
        /// genres, compilations and radio stations. Null when the server gives no answer.
        /// </summary>
        public virtual SearchProposalResults GetCustomSearchProposalResults(string text, int limit)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            Proposals types = requiredSearchProposalsTypes | Proposals.Artists | Proposals.Tracks | Proposals.TracksForAnyArtist
                | Proposals.Compilations | Proposals.RadioStations | Proposals.Genres;
            return ArtistBrowserAPI.getProposalsByName(text, limit, types, true);
        }

        /// <summary>
        /// A proposal chosen in a search box becomes the current proposal of the search, and the
        /// tab that shows it is selected; then the search starts.
        /// </summary>
        public virtual void OnSelectionDoneInSearchProposals(SearchProposalItem proposalItem, bool selectionWasMadeInEditBox)
        {
            if (proposalItem == null)
                return;

            // MusicBusinessLogic applies a new main item and then reports the same selection
            // again; the search started by the apply is not started a second time.
            if (ReferenceEquals(proposalItem, lastAppliedMainItem))
            {
                lastAppliedMainItem = null;
                return;
            }

            var common = DataModel.CommonSW;
            if (common.IsChartsTabSelected && (proposalItem is ArtistProposal || proposalItem is ArtistTrackProposal || proposalItem is RadioStationProposal || proposalItem is GenreProposal))
            {
                // In the charts an artist or track means "similar to", a station its played tracks.
                common.onSelectionDoneInSearchProposals_Charts(proposalItem);
                return;
            }

            if (proposalItem is CompilationProposal && !(proposalItem is SpecialProposal_TopCharts))
            {
                common.SelectCompilationInTopCharts(proposalItem as CompilationProposal);
            }
            else if (!(proposalItem is GenreProposal) && !(proposalItem is SpecialProposal_TopCharts) && common.SelectedTab != SearchTabType.Search)
            {
                common.SelectedTab = SearchTabType.Search;
            }

            common.setCurrentSearchProposal(proposalItem, DataModel.IsWishlistBrowser);
            startSearchForCurrentProposal();
        }
        #endregion

        #region IMusicChildBusinessLogic
        public virtual MainItemButtonStates MainItemButtonState
        {
            get
            {
                var wishable = DataModel.CommonSW.CurrentSearchProposal as IWishableItem;
                if (wishable == null || !DataModel.CommonSW.hasValidSearchProposal())
                    return MainItemButtonStates.None;
                return wishable.isWished() ? MainItemButtonStates.CanUnwish : MainItemButtonStates.CanWish;
            }
        }

        /// <summary>
        /// Restores a search history entry: its tab, then its proposal or chart selection.
        /// </summary>
        public virtual void SearchByItemFromHistory(HistoryItem historyItem)
        {
            var common = DataModel.CommonSW;
            // The entry being left is not stored again while going back.
            common.resetCurrentHistoryItem();

            if (historyItem is SearchHistoryItem_TopSongs)
            {
                common.SelectedTab = SearchTabType.Charts;
                common.onChartsHistoryItem(historyItem as SearchHistoryItem_TopSongs);
            }
            else if (historyItem is SearchHistoryItem_TopArtists)
            {
                var topArtists = historyItem as SearchHistoryItem_TopArtists;
                common.SelectedTab = SearchTabType.TopArtists;
                if (topArtists.Genre != null)
                    common.CurrentTopArtistsGenre = topArtists.Genre;
                if (topArtists.ProposalItem != null)
                {
                    common.setCurrentSearchProposal(topArtists.ProposalItem, DataModel.IsWishlistBrowser);
                    startSearchForCurrentProposal();
                }
            }
            else if (historyItem is SearchHistoryItem)
            {
                var searchItem = historyItem as SearchHistoryItem;
                if (searchItem.TabType != SearchTabType.Wishes && searchItem.TabType != SearchTabType.NoSelection)
                    common.SelectedTab = searchItem.TabType;
                if (searchItem.ProposalItem != null)
                {
                    OnSelectionDoneInSearchProposals(searchItem.ProposalItem, false);
                    alreadyShownMainItem = searchItem.ProposalItem;
                }
            }
            else if (historyItem?.MainProposalItem != null)
            {
                OnSelectionDoneInSearchProposals(historyItem.MainProposalItem, false);
                alreadyShownMainItem = historyItem.MainProposalItem;
            }
        }

        /// <summary>
        /// The main item a history entry just showed; MusicBusinessLogic sets it as the main item
        /// right after, and applying it then does not search again.
        /// </summary>
        private SearchProposalItem alreadyShownMainItem;

        public virtual bool ApplyMainItemSelection()
        {
            SearchProposalItem mainItem = MusicBusinessLogic.Instance.DataModel.MainItemSelection;
            if (!IsProposalValid(mainItem))
                return false;
            if (ReferenceEquals(mainItem, alreadyShownMainItem))
            {
                alreadyShownMainItem = null;
                return true;
            }
            lastAppliedMainItem = null;
            OnSelectionDoneInSearchProposals(mainItem, false);
            lastAppliedMainItem = mainItem;
            return true;
        }

        private SearchProposalItem lastAppliedMainItem;

        /// <summary>
        /// The search shows artists, tracks, compilations, genres, stations, the charts and
        /// favourite lists; "no matches" entries and the own music are shown elsewhere.
        /// </summary>
        public virtual bool IsProposalValid(SearchProposalItem proposal)
        {
            return proposal != null && !(proposal is NoMatchesFoundProposalItem) && !(proposal is SpecialProposal_MyMusic);
        }

        public virtual bool IsMainItemValid(SearchProposalItem proposalItem, out string invalidMessage)
        {
            if (IsProposalValid(proposalItem))
            {
                invalidMessage = null;
                return true;
            }
            invalidMessage = proposalItem == null
                ? GUIUtils.GetStringResource("Music_MainItem_Invalid_Empty", "Nothing selected")
                : string.Format(GUIUtils.GetStringResource("Music_MainItem_Invalid_InSearch", "{0} cannot be shown in the search"), proposalItem.SearchProposal_DisplayText);
            return false;
        }

        /// <summary>
        /// An item the search cannot show stops the running search and empties the results.
        /// </summary>
        public virtual void OnInvalidMainItem()
        {
            StopSearch(false);
            DataModel.clearSearchDataModel(true);
        }

        public virtual void RefreshNews()
        {
            var proposal = DataModel.CommonSW.CurrentSearchProposal;
            DataModel.refreshNewsData(proposal is ArtistProposal || proposal is ArtistTrackProposal ? proposal.ArtistUid : null);
        }
        #endregion
    }
}
