using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using GlobalPlayer;
using IxroVex;
using IxroVex.MM;
using ManagedInterfaces;
using MediaManager.Model;
using PluginPlaylists;
using SearchMusic;
using SearchPlugins;
using SolneTor;

namespace Wishlist
{
    /// <summary>
    /// The search business logic the program creates (one instance, Instance): the music search
    /// of the search tab and of the wishlist browser. Its plugins come from the engine's search
    /// plugin manager; recording and linking put the results into the media organizer.
    /// </summary>
    public class WishesAndSearchBusinessLogicBase : SearchMusicBusinessLogic
    {
        public static WishesAndSearchBusinessLogicBase Instance { get; private set; }

        private readonly SearchPluginManager pluginManager;

        public WishesAndSearchBusinessLogicBase(ITormeraInterfaces tormeraInterfaces, SearchMusicDataModel dataModel, SearchPluginManager pluginManager)
            : base(tormeraInterfaces, dataModel)
        {
            this.pluginManager = pluginManager ?? SearchPluginManager.Instance;
            // Editions without the search keep only the plugin choice (DummySearchPluginsStore).
            PluginsStore = TormeraInfo.Instance.HasSearch ? (SearchPluginsStore)new EngineSearchPluginsStore(this.pluginManager) : new DummySearchPluginsStore();
            PplMan = new PluginPlaylists.PluginPlaylistMan(new PluginHost.PluginHostStandIn(this.pluginManager.GetSearchPlugins().Select(p => p.Name).ToArray()));
            SearchDataModel = dataModel;
            Instance = this;

            // Without a view (setGUIActions) the search still learns when the plugins are ready,
            // so a search asked for before then starts as soon as they are.
            PluginsStore.setPluginActions(onSearchPluginsInitialized, onSearchPluginsChanged);
        }

        private void onSearchPluginsChanged()
        {
            Logger.Instance().WriteLog(LogLevels.Info, "Search plugins: " + string.Join(", ", PluginsStore.AllSearchPlugins.Select(p => p.NameAndVersion)));
        }

        public SearchMusicDataModel SearchDataModel { get; private set; }

        /// <summary>
        /// The plugin host's playlist functions (used by the templists).
        /// </summary>
        public IPluginPlaylistMan PplMan { get; private set; }

        #region record / link
        /// <summary>
        /// Each result is downloaded by its plugin; what was downloaded is added to the media
        /// organizer and the result marked as recorded there, a failed download marks it failed.
        /// </summary>
        protected override void StartRecord(IList<SearchResultData> searchResults, bool forceEncodeAsAudio, AlternativeQualityFormat qualityFormat)
        {
            foreach (SearchResultData result in searchResults ?? new List<SearchResultData>())
            {
                ManagedSolneTortate item = result.TormeraItem;
                if (item.IsProcessing)
                    continue;

                bool asAudio = forceEncodeAsAudio || !result.IsVideo || !isSaveAsVideoAllowed();
                item.setActivityState(ActivityStateType.running);
                item.setProcessingState(ProcessingStateType.downloading);

                var job = pluginManager.Download(result.Plugin, result.UrlOfSourcePage, asAudio, qualityFormat?.FormatId);
                if (!job.Succeeded)
                {
                    Logger.Instance().WriteLog(LogLevels.Warning, "Search record failed: " + result + " (" + result.Plugin + ", " + result.UrlOfSourcePage + ")");
                    item.setProcessingState(ProcessingStateType.failed);
                    item.setActivityState(ActivityStateType.failed);
                    continue;
                }

                item.setProcessingState(ProcessingStateType.downloadComplete);
                IxroVex.Wishes.ClipIdFilter.Instance.AddClipId(result.UrlOfSourcePage, asAudio, result.Artist, result.Title, "recorded from search");
                MediaFile file = addToMediaOrganizer(result, asAudio);
                if (file != null)
                    item.setInMO(file.TormeraId);
                else
                {
                    item.setProcessingState(ProcessingStateType.recorded);
                    item.setActivityState(ActivityStateType.finished);
                }
            }
        }

        private MediaFile addToMediaOrganizer(SearchResultData result, bool asAudio)
        {
            var manager = MMHolder.MoManager;
            if (manager == null)
                return null;
            return manager.AddSearchResults(new[] { result }, asAudio)?.FirstOrDefault();
        }

        /// <summary>
        /// The results are added to the media organizer as links (search results), so they can be
        /// played from there.
        /// </summary>
        protected override void LinkSearchResultsToPlayer(IList<SearchResultData> searchResults)
        {
            var manager = MMHolder.MoManager;
            if (manager == null || searchResults == null || searchResults.Count == 0)
                return;

            foreach (var group in searchResults.GroupBy(r => !r.IsVideo))
            {
                var list = group.ToList();
                MediaFile[] files = manager.AddSearchResults(list, group.Key);
                for (int i = 0; i < list.Count && files != null && i < files.Length; i++)
                {
                    if (files[i] != null)
                        list[i].TormeraItem.setInMO(files[i].TormeraId);
                }
            }
        }
        #endregion

        #region extra info, quality, play
        /// <summary>
        /// The plugin that found the result is asked for what it knows about the page: album,
        /// bitrate and picture; without that, the result's own cover is used.
        /// </summary>
        protected override void DoLoadExtraInfoAndPreview(ExtraInfoBuilder extraInfoBuilder)
        {
            SearchResultData result = extraInfoBuilder.SearchResult;
            PluginMediaItem media = pluginManager.GetMediaByPageUrl(result.Plugin, result.UrlOfSourcePage);
            if (media != null)
            {
                extraInfoBuilder.Album = media.Album ?? string.Empty;
                extraInfoBuilder.Bitrate = media.Bitrate;
                extraInfoBuilder.SetPictureFromURL(media.PictureUrl ?? result.CoverURL);
                extraInfoBuilder.Success = true;
            }
            else if (result.IsMusicCollectionSearchResult && File.Exists(result.Path))
            {
                extraInfoBuilder.Success = true;
            }
            else if (!string.IsNullOrEmpty(result.CoverURL))
            {
                extraInfoBuilder.SetPictureFromURL(result.CoverURL);
                extraInfoBuilder.Success = true;
            }
        }

        protected override IBackgroundSearcher BuildBackgroundSearcher()
        {
            // Clips downloaded once already are not offered to the server again.
            return new IxroVex.Wishes.ClipFilteringBackgroundSearcher(new BackgroundSearcher(pluginManager), IxroVex.Wishes.ClipIdFilter.Instance);
        }

        /// <summary>
        /// The formats the plugin offers for the result besides its default one; empty when the
        /// plugin cannot choose a quality.
        /// </summary>
        public override List<AlternativeQualityFormat> RetrieveQualityChoosingDataFromPlugin(SearchResultData resultData)
        {
            var formats = new List<AlternativeQualityFormat>();
            if (resultData == null || !resultData.PluginSupportsQualityChoosing)
                return formats;

            PluginMediaItem media = pluginManager.GetMediaByPageUrl(resultData.Plugin, resultData.UrlOfSourcePage);
            if (media == null)
                return formats;

            foreach (var format in media.AlternativeFormats)
            {
                int height = 0;
                string digits = new string(format.Key.TakeWhile(char.IsDigit).ToArray());
                int.TryParse(digits, out height);
                formats.Add(new AlternativeQualityFormat(format.Key, format.Value, null, 0, height, 0, !media.IsVideo));
            }
            return formats;
        }

        /// <summary>
        /// Plays the result from the own collection (local file) or from the media address its
        /// plugin knows; false when there is nothing to play.
        /// </summary>
        public override bool playSearchResult(SearchResultData searchResult)
        {
            if (searchResult == null || !searchResult.IsPlayable)
                return false;

            string location = null;
            if (searchResult.IsMusicCollectionSearchResult && File.Exists(searchResult.Path))
                location = searchResult.Path;
            else
                location = pluginManager.GetMediaByPageUrl(searchResult.Plugin, searchResult.UrlOfSourcePage)?.MediaUrl;

            if (string.IsNullOrEmpty(location))
                return false;

            var player = MediaPlayerNET.Instance.RealMediaPlayer;
            if (player == null)
                return false;
            player.FilePath = location;
            player.Play();
            return true;
        }
        #endregion
    }
}
