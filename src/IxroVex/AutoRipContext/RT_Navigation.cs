using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Sends the radio navigation requests (home, search, lists, single station and its tabs)
    /// through BroadcastAPI on a worker task and hands each answer to the callback on the UI
    /// thread. The server keeps the view history per resource, so back and refresh are server
    /// paths; the station tabs are resources of their own ("suggestion", "artist", "songHistory",
    /// "showsAndPodcats") loaded from broadcast/{resource}/station/{streamUID}.
    /// </summary>
    public class RT_Navigation
    {
        public const string Resource = "radio";
        /// <summary>Path of a station's single view.</summary>
        public const string StationPath = "broadcast/radio/station/";
        /// <summary>Path of the stations playing an artist.</summary>
        public const string ArtistStationsPath = "broadcast/radio/artist/";
        /// <summary>Path of one of the user's favourite lists.</summary>
        public const string FavListPath = "broadcast/radio/favlist/";

        private readonly QueryBuilder queryBuilder;
        private readonly ServerRequestResurceRevisionHelper revisionHelper;
        private readonly Action<BroadcastAPI> onNavigateDone;

        public RT_Navigation(QueryBuilder queryBuilder, ServerRequestResurceRevisionHelper revisionHelper, Action<BroadcastAPI> onNavigateDone)
        {
            this.queryBuilder = queryBuilder;
            this.revisionHelper = revisionHelper;
            this.onNavigateDone = onNavigateDone;
        }

        public string SearchQuery { get; set; }

        private NameValueCollection mainParams(bool withLeftSide)
        {
            return queryBuilder.GetFilterParams(false, withLeftSide, false, Resource);
        }

        public void navigateHome(bool applyRestriction)
        {
            SearchQuery = null;
            send(BroadcastAPI.navigateHome(Resource, mainParams(true)));
        }

        public void navigateSearch(string text, bool force = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            SearchQuery = text;
            send(BroadcastAPI.search(Resource, text, mainParams(true)));
        }

        /// <summary>
        /// Opens the view behind a URL, relative to the base path of the view it came from; an
        /// empty URL asks for that view again.
        /// </summary>
        public void navigateTo(string url, string basePath)
        {
            send(BroadcastAPI.navigate(Resource, url, basePath, mainParams(true)));
        }

        public void navigateTo(Favorites.FavoriteListItem favlist)
        {
            if (favlist == null || string.IsNullOrEmpty(favlist.Uid))
            {
                return;
            }
            send(BroadcastAPI.navigate(Resource, FavListPath + favlist.Uid, null, mainParams(true)));
        }

        /// <summary>
        /// Opens a station. Without a stream item the second argument is the station view's
        /// navigation URL (or the base path of the station open before, for a reload).
        /// </summary>
        public void singleStation(RTStreamItem streamItem, string basePathOrUrl)
        {
            if (streamItem != null && !string.IsNullOrEmpty(streamItem.StreamUID))
            {
                send(BroadcastAPI.navigate(Resource, StationPath + streamItem.StreamUID, null, mainParams(false)));
            }
            else
            {
                send(BroadcastAPI.navigate(Resource, basePathOrUrl, revisionHelper.GetBasePath(Resource), mainParams(false)));
            }
        }

        public void stationsMatchingArtist(string artistUID)
        {
            if (string.IsNullOrEmpty(artistUID))
            {
                return;
            }
            send(BroadcastAPI.navigate(Resource, ArtistStationsPath + artistUID, null, mainParams(true)));
        }

        public void navigateBack()
        {
            send(BroadcastAPI.navigateBack(Resource, mainParams(true)));
        }

        /// <summary>
        /// Asks for the view last shown for the resource again (the server keeps it per session).
        /// </summary>
        public void refreshCurrentView(string resource)
        {
            resource = string.IsNullOrEmpty(resource) ? Resource : resource;
            send(BroadcastAPI.refresh(resource, queryBuilder.GetFilterParams(false, resource == Resource, false, resource)));
        }

        public void applyLeftSideRestriction()
        {
            refreshCurrentView(Resource);
        }

        public void ShowsAndPodcasts(string streamUID)
        {
            stationTab(streamUID, "showsAndPodcats");
        }

        public void SuggestionStations(string streamUID)
        {
            stationTab(streamUID, "suggestion");
        }

        public void FrequentlyPlayingArtists(string streamUID)
        {
            stationTab(streamUID, "artist");
        }

        public void TrackHistory(string streamUID)
        {
            stationTab(streamUID, "songHistory");
        }

        private void stationTab(string streamUID, string resource)
        {
            if (string.IsNullOrEmpty(streamUID))
            {
                return;
            }
            send(BroadcastAPI.navigate(resource, "broadcast/" + resource + "/station/" + streamUID, null, queryBuilder.GetFilterParams(false, false, false, resource)));
        }

        private void send(BroadcastAPI api)
        {
            Task.Run(() =>
            {
                try
                {
                    api.Request();
                }
                catch (Exception ex)
                {
                    Logger.qaRadioLog.Error("RT_Navigation: request " + api + " failed: " + ex.Message);
                    return;
                }
                if (api.Response == null)
                {
                    Logger.qaRadioLog.Error("RT_Navigation: no answer for " + api);
                    return;
                }
                UIDispatcher.BeginInvoke(() => onNavigateDone(api));
            });
        }
    }
}
