/*
 * Abstract search logic that sits between the search GUI, the plugin store and the search
 * operation controller. Derived classes supply recording, linking to the player, extra-info
 * loading, building the background searcher and playback, while this class gates and orders those
 * calls. A search requested while the data model still waits for plugin initialization only sets a
 * flag, and onSearchPluginsInitialized later runs that deferred search. Searches, refreshes and
 * cancellation all go through the one controller built in the constructor. GUI callbacks for
 * scrolling, selection and autoplay are stored as delegates and invoked only when set.
 */
using IxroVex;
using IxroVex.TormeraEvents;
using SolneTor;
using IxroVex.TormeraServerAPI;
using GlobalPlayer;
using jData.media;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using Wishlist;

namespace SearchMusic
{
    /// <summary>
    /// the business logic of the search (Search vs DownloadMusic)
    /// </summary>
    public abstract class SearchMusicBusinessLogic : SearchBusinessLogicBase, ICustomLivePlayer
    {
        private readonly SearchResultsDataModel searchResultsDataModel;
        private readonly IFeaturesValidator featuresValidator;
        private readonly ILicenseManager licenseManager;
        public SearchPluginsStore PluginsStore { get; protected set; }

        /// <summary>
        /// Owns the current search operation. It is created once per instance and given
        /// updateItemWishedState so that results can refresh their wished state.
        /// </summary>
        private readonly SearchOperationController currentSearchOperationController;
        protected readonly PostProcessing.IPostProcessing postProcessingQueue;

        public SearchMusicBusinessLogic(ITormeraInterfaces tormeraInterfaces, SearchResultsDataModel dm)
            : base(tormeraInterfaces, dm)
        {
            searchResultsDataModel = dm;
            featuresValidator = tormeraInterfaces.getFeaturesValidator();
            licenseManager = tormeraInterfaces.getLicenseManager();

            currentSearchOperationController = new SearchOperationController(this, dm, updateItemWishedState);
            postProcessingQueue = tormeraInterfaces.getPostProcessing();
            // The four proposal kinds are combined as bit flags into one mask.
            requiredSearchProposalsTypes = Proposals.artist | Proposals.track | Proposals.videos | Proposals.mblink;

            // Hands the server-controlled search manager a factory delegate, so the background
            // searcher is built through the derived class's BuildBackgroundSearcher.
            ServerControlledSearchManager.Instance.Initialize(() => BuildBackgroundSearcher());
            // Assigning this callback replaces any handler registered before it, so changes in the
            // options dialog reach this instance.
            TormeraGUICallbacks.Action_RefreshCurrentSearch = onSearchSettingsChangedInOptionsDialog;
        }

        private Storyboard pluginsInitializationStoryboard;
        /// <summary>
        /// Set when a search is requested before the plugins are ready; onSearchPluginsInitialized
        /// reads it to start that search.
        /// </summary>
        private bool startSearchAsSoonAsPluginsAreInitialized = false;
        private Action actionUpdateScrollPosition;
        private Action<object> actionSelectExpandedItem;

        /// <summary>
        /// Called by the view. It stores the scroll and selection callbacks, starts the plugin
        /// initialization animation and registers onSearchPluginsInitialized with the plugin store.
        /// PluginsStore must already be assigned by the derived class, because it is dereferenced
        /// here.
        /// </summary>
        public void setGUIActions(Action checkNewSearchPlugins, Storyboard storyboard, Action updateScrollPosition, Action<object> selectExpandedItem)
        {
            actionUpdateScrollPosition = updateScrollPosition;
            actionSelectExpandedItem = selectExpandedItem;

            pluginsInitializationStoryboard = storyboard;
            // A null storyboard skips the animation, and onSearchPluginsInitialized then has
            // nothing to stop.
            if (storyboard != null)
            {
                storyboard.Begin();
            }
            
            PluginsStore.setPluginActions(onSearchPluginsInitialized, checkNewSearchPlugins);
        }
        /// <summary>
        /// Detaches the plugin store callbacks and the scroll callback, so later
        /// updateScrollPosition calls do nothing.
        /// </summary>
        public void resetGUIActions()
        {
            PluginsStore.resetPluginActions();
            actionUpdateScrollPosition = null;
        }

        // 
        // This method is called when the Plugin Store PluginsInitialized() is called.
        // So all the Search code can assume the plugins are ready to be called
        // 
        public void onSearchPluginsInitialized() 
        {
            // Stops the animation started in setGUIActions and drops the reference, so the
            // animation is stopped only once.
            if (pluginsInitializationStoryboard != null)
            {
                pluginsInitializationStoryboard.Stop();
                pluginsInitializationStoryboard = null;
            }

            // Clearing this flag makes startSearchForCurrentProposal run searches directly from
            // now on instead of deferring them.
            searchResultsDataModel.WaitingForPluginsInitialization = false;
            if (startSearchAsSoonAsPluginsAreInitialized)
            {
                startSearch_AfterPluginsAreInitialized();
            }           
        }

        /// <summary>
        /// When the plugin selection is unchanged, or when updateSearchPluginsCollection returns
        /// false, the current search is refreshed at once.
        /// </summary>
        private void onSearchSettingsChangedInOptionsDialog(bool selectedSearchPluginsChanged)
        {
            if( selectedSearchPluginsChanged)
            {
                if (PluginsStore.updateSearchPluginsCollection())
                {
                    // Will invoke again this method when updateSearchPluginsCollection ends
                    return;
                }
            }

            refreshCurrentSearch(); 
        }


        public override bool isNormalView()
        {
            return searchResultsDataModel.IsSearchNormalView;
        }

        #region record
        protected bool allowRecord(bool fromSearchTab)
        {
            return true;
        }

        /// <summary>
        /// Records only after allowRecord and the legal warning dialog both pass. It returns false
        /// without recording when either refuses, and true once the derived StartRecord has been
        /// called.
        /// </summary>
        private bool startRecord(IList<SearchResultData> searchResults, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat)
        {
            if (!allowRecord(true))
                return false;

            if (!UserConfirmationDialogsManager.showLegalWarning4SearchMusicRecord())
                return false;

            StartRecord(searchResults, forceEncodeAsAudio, qualityFormat);
            return true;
        }

        /// <summary>
        /// Album information is patched into the results before the derived class links them to the
        /// player.
        /// </summary>
        public void linkSearchResultsToPlayer(IList<SearchResultData> searchResults)
        {
            patchAlbumInformation(searchResults);
            LinkSearchResultsToPlayer(searchResults);
        }

        /// <summary>
        /// The three public record entry points differ only in the forced audio encoding and the
        /// quality format. Record passes false and null, RecordAsAudio passes true and null, and
        /// RecordVideoInSpecificFormat passes false and the given format.
        /// </summary>
        public bool Record(IList<SearchResultData> searchResults)
        {
            return startRecord(searchResults, false, qualityFormat: null);
        }

        public bool RecordAsAudio(IList<SearchResultData> searchResults)
        {
            return startRecord(searchResults, true, qualityFormat: null);
        }

        public bool RecordVideoInSpecificFormat(IList<SearchResultData> searchResults, AlternativeQualityFormat qualityFormat)
        {
            return startRecord(searchResults, false, qualityFormat);
        }

        /// <summary>
        /// Sends an abort only to results whose item is processing and leaves the others untouched;
        /// an empty list does nothing.
        /// </summary>
        public void StopRecord(IList<SearchResultData> searchResults)
        {
            foreach (SearchResultData sr in searchResults)
            {
                if (sr.TormeraItem.IsProcessing)
                    sr.TormeraItem.RequestAction(ManagedSolneTortate.Action.ActionAbort);
            }
        }

        /// <summary>
        /// Video recording depends on the features validator allowing the online video feature;
        /// updateRecordButtonCaptionAndIcon uses this check to choose between video and audio
        /// captions.
        /// </summary>
        public bool isSaveAsVideoAllowed()
        {
            return featuresValidator.isFeatureAllowed(EnumTormeraFeatures.FEATURE_ONLINE_VIDEO);
        }

        #endregion


        /// <summary>
        /// Cancels and destroys the current search operation before the shared search manager is
        /// shut down.
        /// </summary>
        public void CleanUpSearchMusicBusinessLogic()
        {
            currentSearchOperationController.CancelSearchAtShutdown();

            ServerControlledSearchManager.Instance.Shutdown();
        }


        /// <summary>
        /// A link choice maps to AddLinkToMOP and anything else maps to Record; the button is then
        /// refreshed for the new choice.
        /// </summary>
        public void updateRecordChoice(bool isLink, bool isAlbumSelection)
        {
            searchResultsDataModel.RecordChoice = isLink ? RecordChoiceType.AddLinkToMOP : RecordChoiceType.Record;
            updateRecordButtonCaptionAndIcon(isAlbumSelection);
        }

        /// <summary>
        /// The declared order fixes the integers written to RecordButtonIconState: 0 is link video,
        /// 1 link audio, 2 record video and 3 record audio. Reordering these members changes the
        /// values the view receives.
        /// </summary>
        enum RecordIconType
        {
            linkToMOP_Video,
            linkToMOP_Audio,
            record_Video,
            record_Audio
        }

        /// <summary>
        /// Picks the record button caption and icon from the current RecordChoice, from whether an
        /// album is selected and from whether the results are music tracks. Example: the Record
        /// choice with video allowed, non-music results and an album selected gives the
        /// RecordChoices_RecordAlbumAsVideo caption and icon state 2.
        /// </summary>
        public void updateRecordButtonCaptionAndIcon(bool isAlbumSelection)
        {
            string recordButtonCaption = string.Empty;
            string recordButtonStatusBarInfo = string.Empty;
            RecordIconType iconType = RecordIconType.linkToMOP_Audio;
            bool isMusicTracks = searchResultsDataModel.isMusicTracks();

            switch (searchResultsDataModel.RecordChoice)
            {
                case RecordChoiceType.AddLinkToMOP:
                    {
                        // LINK TO MOP
                        recordButtonCaption = GUIUtils.GetStringResource(isAlbumSelection ? "RecordChoices_AlbumToPlaylist_ButtonContent" : "menuItemLinkSearchResultsToPlayer");
                        recordButtonStatusBarInfo = isAlbumSelection ? GUIUtils.GetStringResource("RecordChoices_TrackToPlaylist_Description") : GUIUtils.GetStringResource("RecordChoices_TrackToPlaylist_Description");
                        // Music tracks get the audio link icon; any other results get the video
                        // link icon.
                        iconType = isMusicTracks ? RecordIconType.linkToMOP_Audio : RecordIconType.linkToMOP_Video;
                        break;
                    }
                case RecordChoiceType.Record:
                    {
                        // RECORD
                        recordButtonCaption = isSaveAsVideoAllowed() && !isMusicTracks ? GUIUtils.GetStringResource(isAlbumSelection ? "RecordChoices_RecordAlbumAsVideo" : "RecordChoices_RecordVideo") : GUIUtils.GetStringResource(isAlbumSelection ? "RecordChoices_RecordAlbumAsAudio" : "RecordChoices_RecordTrackAsAudio");
                        iconType = isSaveAsVideoAllowed() && !isMusicTracks ? RecordIconType.record_Video : RecordIconType.record_Audio;
                        break;
                    }
                // With no choice the method returns before writing anything, so the button keeps
                // its previous caption and icon.
                case RecordChoiceType.None:
                default:
                    {
                        return;

                    }
            }

            searchResultsDataModel.RecordButtonContent = recordButtonCaption;
            searchResultsDataModel.RecordButtonIconState = (int)iconType;
        }

        /// <summary>
        /// Loads extra info and preview once per result; a result that is already loaded or still
        /// loading is skipped. The work runs on a new thread whose completion is awaited, so the
        /// store step below runs after that thread finishes, on the caller's synchronization
        /// context when one is present.
        /// </summary>
        public async void LoadSearchResultExtraInfoAndPreview(SearchResultData searchResult)
        {
            if (!searchResult.HasExtraInfoLoaded && !searchResult.IsExtraInfoLoading)
            {
                {
                    // The builder captures the album that is selected at the time of this call.
                    ExtraInfoBuilder extraInfoBuilder = new ExtraInfoBuilder(searchResult, DataModel.CurrentSelectedAlbum);
                    System.Threading.Tasks.TaskCompletionSource<ExtraInfoBuilder> tcs = new System.Threading.Tasks.TaskCompletionSource<ExtraInfoBuilder>();

                    // Note: We have to run this code as an STA thread i.e. mainly in order to avoid
                    // a crash in function ipWishlistBrowser.fillIPList() when trying to retrive
                    // an image from the file system. 
                    System.Threading.Thread thread = new System.Threading.Thread(() => DoWork_LoadExtraInfoAndPreview_Thread(extraInfoBuilder, tcs));
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    // As a background thread it doesn't keep the process alive at shutdown.
                    thread.IsBackground = true;
                    thread.Start();
                   
                    // If loading threw, the exception is logged here and the info is stored as not loaded.
                    try
                    {
                        await tcs.Task;
                    }
                    catch (Exception ex)
                    {
                        // Stored as not loaded, so the info is loaded again next time.
                        Logger.Instance().WriteLog(LogLevels.Error, "LoadSearchResultExtraInfoAndPreview: " + ex.Message);
                        extraInfoBuilder.Success = false;
                    }
                    // Runs on both success and failure; on failure, Success has already been set
                    // to false before this call.
                    extraInfoBuilder.StoreExtraInfoIntoSearchResult();
                }
            }
        }

        /// <summary>
        /// Bridges the worker thread to the awaiting method. It passes the builder on success, or
        /// the thrown exception, which then rethrows at the await instead of ending the thread
        /// unhandled.
        /// </summary>
        private void DoWork_LoadExtraInfoAndPreview_Thread(ExtraInfoBuilder extraInfoBuilder, System.Threading.Tasks.TaskCompletionSource<ExtraInfoBuilder> tcs)
        {
            try
            {
                DoLoadExtraInfoAndPreview(extraInfoBuilder);
                tcs.SetResult(extraInfoBuilder);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        }

        protected abstract void StartRecord(IList<SearchResultData> searchResults, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat);
        protected abstract void LinkSearchResultsToPlayer(IList<SearchResultData> searchResults);
        protected abstract void DoLoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder);
        protected abstract IBackgroundSearcher BuildBackgroundSearcher();
        public abstract List<AlternativeQualityFormat> RetrieveQualityChoosingDataFromPlugin(SearchResultData resultData);

        /// <summary>
        /// When the common base code returns true, the request counts as handled and nothing more
        /// happens. Otherwise the search is either deferred until the plugins are initialized or
        /// started now.
        /// </summary>
        public override void startSearchForCurrentProposal()
        {
            if (startSearchForCurrentProposal_CommonCode()) 
                return;

            if (searchResultsDataModel.WaitingForPluginsInitialization)
            {
                startSearchAsSoonAsPluginsAreInitialized = true;
            }
            else
            {
                startSearch_AfterPluginsAreInitialized();
            }
        }

        /// <summary>
        /// Setting the view that is already selected starts no new search.
        /// </summary>
        public void changeSelectedSearchViewTo(SearchViewType view)
        {
            if (DataModel.CommonSW.SelectedSearchView != view)
            {
                DataModel.CommonSW.SelectedSearchView = view;
                startSearchForCurrentProposal();
            }
        }

        /// <summary>
        /// A new log id is taken first, so the running and cancelled flags that the controller sets
        /// are tagged with this search's id.
        /// </summary>
        private void startSearch_AfterPluginsAreInitialized() 
        {
            searchResultsDataModel.UpdateSearchLogId();
            currentSearchOperationController.PerformSearchOrRefresh(isNewSearch: true);
        }

        /// <summary>
        /// Cancels only when no other search follows, because a following search replaces the
        /// current operation itself when it starts.
        /// </summary>
        public override void StopSearch(bool anotherSearchIsStarted)
        {
            if (!anotherSearchIsStarted)
            {
                currentSearchOperationController.CancelCurrentSearch();
            }
        }

        /// <summary>
        /// With the timer flag, calls made within one second of each other collapse into a single
        /// search one second after the last call. Without the flag, the search restarts at once.
        /// </summary>
        public void refreshCurrentSearch(bool useTimerToAvoidSuccesiveRequests = false)
        {
            currentSearchOperationController.RefreshSearch(useTimerToAvoidSuccesiveRequests);
        }

        /// <summary>
        /// Album tracks are refreshed by rerunning the current search immediately.
        /// </summary>
        public override void refreshCurrentAlbumTracks()
        {
            currentSearchOperationController.RefreshSearch();
        }

        public abstract bool playSearchResult(SearchResultData searchResult);

        /// <summary>
        /// Items of any other type aren't played and return false.
        /// </summary>
        bool ICustomLivePlayer.PlayItem(object item)
        {
            return item is SearchResultData ? this.playSearchResult(item as SearchResultData) : false;
        }

        public void updateScrollPosition()
        {
            if (actionUpdateScrollPosition != null)
            {
                actionUpdateScrollPosition();
            }
        }
        public void SelectItemInList(object item)
        {
            if (actionSelectExpandedItem != null)
                actionSelectExpandedItem(item);
        }

        public void OnStopBeforeClosing()
        {
            PluginsStore.CleanUpPluginsStore();
        }

        private Action actionSetFocusOnAlbumsAndPlayFirstAvailableItem;
        public void SetActionForAutoplay(Action actionForAutoplay)
        {
            actionSetFocusOnAlbumsAndPlayFirstAvailableItem = actionForAutoplay;
        }

        /// <summary>
        /// Autoplay fires for the ranked view when it is enabled, not in news mode and not
        /// suppressed, or after a double-click from music zoom. The suppression flag is cleared on
        /// every call, so it blocks at most one autoplay; the double-click flag is cleared only
        /// when autoplay fires.
        /// </summary>
        public void StartAutoplay()
        {
            if ((DataModel.IsRankedViewAutoplayEnabled && !DataModel.CommonSW.IsArtistTracksViewMode_News && !DataModel.DoNotStartAutoPlay)
                || DataModel.AutoPlayAfterDoubleClickFromMusicZoom)
            {
                actionSetFocusOnAlbumsAndPlayFirstAvailableItem?.Invoke();
                DataModel.AutoPlayAfterDoubleClickFromMusicZoom = false;
            }

            DataModel.DoNotStartAutoPlay = false;
        }

        /// <summary>
        /// Passing true plays at once and leaves the double-click flag set, so the next
        /// StartAutoplay call also fires and then clears the flag. Passing false only clears the
        /// flag.
        /// </summary>
        public void ForceAutoplay(bool isNeedToBePlayed)
        {
            DataModel.AutoPlayAfterDoubleClickFromMusicZoom = isNeedToBePlayed;

            if (isNeedToBePlayed)
            {
                actionSetFocusOnAlbumsAndPlayFirstAvailableItem?.Invoke();
            }
        }

        public void SetAlwaysAutoPlayForMusicUniverse()
        {
            DataModel.IsRankedViewAutoplayEnabled = true;
        }

        /// <summary>
        /// Returns every plugin when the selected media type allows audio plugins, and otherwise
        /// only the plugins that aren't audio. An empty store gives an empty list.
        /// </summary>
        public override List<SearchPluginInfo> getPluginsForCurrentAudioVideoSettings()
        {
            bool isMusicTracks = DataModel.selectedMediaTypeAllowsAudioPlugins();
            List<SearchPluginInfo> list = new List<SearchPluginInfo>();
            foreach (SearchPluginInfo plugin in PluginsStore.AllSearchPlugins)
            {
                if (isMusicTracks || !plugin.IsAudio)
                {
                    list.Add( plugin );
                }
            }
            return list;
        }
    }
}
