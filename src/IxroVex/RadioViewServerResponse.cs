/*
 * Turns deserialized server objects for the radio view into a RadioViewServerResponse filled with
 * list items the view can show. ParseNewApiResponse branches on the runtime type of the response
 * (simple list, single station entity, single station view, or browse list and its subtypes) and
 * copies its header fields. It converts the contained lists through JsonListToRTList, which calls
 * JSONItemToRTListItem for each element. Breadcrumbs go through JsonToBreadcrumbList, and
 * drop-target rules are read by reflection from properties with a fixed name suffix.
 * ParseExtendedStreamBase separately copies stream cut and padding settings into an
 * ExtendedStreamData.
 */
using jData.broadcast.radio;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using jData;
using jData.broadcast.radio.filter;
using IxroVex.AutoRipContext;
using IxroVex;

namespace IxroVex
{
    /// <summary>
    /// A result holder filled by ParseNewApiResponse. The constructor makes DropTargetTypes and
    /// Filters empty collections so they are never null after construction. Data, the side lists
    /// and BreadcrumbList stay null until a parser branch sets them.
    /// </summary>
    public class RadioViewServerResponse
    {
        public RadioViewServerResponse()
        {
            this.IsDeleteFavListEnabled = false;
            this.ActiveFavoritesList = null;
            this.CurrentFavoritesList = null;
            this.SearchQuery = null;
            this.IsBackEnabled = false;
            this.StationDetails = null;
            this.DropTargetTypes = new Dictionary<string, List<string>>();
            this.Filters = new List<ServerSide_Filter>();
            this.IsSimpleListViewResponse = false;
        }

        /// <summary>
        /// True only when the response was a SimpleListView.
        /// </summary>
        public bool IsSimpleListViewResponse { get; set; }

        public string Resource { get; set; }

        public List<object> Data { get; set; }

        public List<RTListItem> LeftSideList { get; set; }

        public List<RTListItem> LeftSideOwnList { get; set; }

        public List<RTListItem> BreadcrumbList { get; set; }

        public string MassRecordingTitle { get; set; }

        public string MassRecordingUrl { get; set; }

        /// <summary>
        /// Copied from the server's all-stations count in the SingleStationView and BrowseListView
        /// branches; it stays 0 otherwise.
        /// </summary>
        public int TotalStationsCount { get; set; }

        /// <summary>
        /// Copied from the server's filtered-stations count in the same two branches as
        /// TotalStationsCount.
        /// </summary>
        public int FilterStationsCount { get; set; }

        public string BasePath { get; set; }

        public string RestrictionType { get; set; }

        /// <summary>
        /// The server's selected left-side items. RestrictionType holds the matching left-side mode
        /// string.
        /// </summary>
        public List<int> RestrictionValues { get; set; }

        public List<string> OwnItemsRestrictionValues { get; set; }

        public string Genre { get; set; }

        public string SearchQuery { get; set; }

        public string ActiveFavoritesList { get; set; }

        public string CurrentFavoritesList { get; set; }

        public bool IsDeleteFavListEnabled { get; set; }

        /// <summary>
        /// Null means the server sent no pin state. Otherwise it is true only when the server's
        /// isPinned equals 1.
        /// </summary>
        public bool? IsCurrentViewPinned { get; set; }

        public int Revision { get; set; }

        public bool IsBackEnabled { get; set; }

        /// <summary>
        /// Left at the enum default unless a BrowseListView response sets it, in which case it is
        /// normal or a subtype-specific value.
        /// </summary>
        public eRadioViewNavigationType RadioNavType { get; set; }

        /// <summary>
        /// Filled only in the SingleStationEntity and SingleStationView branches.
        /// </summary>
        public RTListServerItem StationDetails { get; set; }

        public string RecordingStationsNavigationURL { get; set; }

        public bool SuitableForMassripping { get; set; }

        public List<ServerSide_Filter> Filters { get; set; }

        /// <summary>
        /// Maps a property name, with the _dropTargetForTypes suffix removed, to the list of types
        /// that property holds.
        /// </summary>
        public Dictionary<string,List<string>> DropTargetTypes { get; set; }
    }
    
    /// <summary>
    /// Stateless static helpers that turn server list objects into view items. ParseNewApiResponse
    /// is the entry point; the private helpers serve it.
    /// </summary>
    public class AutoRipServerListParser
    {
        /// <summary>
        /// True for a stream item, or for a label whose navigation target area the ListItem check
        /// reports as radio. The label cast runs only after the is-check succeeds, so it does not
        /// yield null here.
        /// </summary>
        public static bool isRadioListItem(object listItem)
        {
            return (listItem is StreamListItem) ||
                (listItem is jData.broadcast.Label &&
                 ((listItem as jData.broadcast.Label) as ListItem).isNavigationTargetAreaRadio());
        }

        public static bool isRadioItem(object item)
        {
            return (item is RTListItem) || (item is RTListLabelItem);
        }

        /// <summary>
        /// Maps one server object to a view item by testing its runtime type in a fixed order. It
        /// returns null for unknown types, for podcast items lacking podcast or latestEpisode, and
        /// for labels whose navigationTargetType fails validation. Within the label branch, the
        /// Country, Genre, Artist, FavList and PinnedItem checks are reached only by objects that
        /// already passed the Label test. Only the generic label fallback tells items with and
        /// without a navigation URL apart.
        /// </summary>
        public static ListItemBase JSONItemToRTListItem(object o, bool leftSide, bool ownItems, string resource, string basePath)
        {
            ListItemBase ret = null;
            if (o is jData.broadcast.radio.StreamListItem)
            {
                ret = new RTListServerItem(o as jData.broadcast.radio.StreamListItem);
            }
            else if (o is jData.broadcast.podcast.PodcastListItem)
            {
                var ltem = o as jData.broadcast.podcast.PodcastListItem;
                if (ltem.podcast != null && ltem.latestEpisode != null)
                {
                    // The podcast item is created for the RadioSingleStation location, the same
                    // location whose idle states the SingleStationView branch cleans up.
                    var podcastItem = new Podcast.PodcastItem(ltem, false, ltem.podcast.podcastUID, PodcastItemLocation.RadioSingleStation);
                    podcastItem.updateFromServer(ltem.podcast, ltem.latestEpisode, ltem);
                    podcastItem.BasePath = basePath;
                    podcastItem.NavigationUrl = (o as jData.broadcast.podcast.PodcastListItem).navigationURL;
                    podcastItem.OriginResource = resource;

                    ret = podcastItem;
                }
            }
            else if (o is jData.broadcast.Label
                     && jData.ValidateJsonHelper.IsNavigationTargetTypeValid((o as jData.broadcast.Label).navigationTargetType))
            {
                // Left-side items get their own item classes. ownItems picks between the left-side
                // lists: in the own list a FavList becomes a favorites-list entry and any other
                // label becomes an own item.
                if (leftSide == true)
                {
                    jData.broadcast.Label lbl = o as jData.broadcast.Label;
                    if (ownItems == false)
                    {
                        // check for sublist - for under "Meine Genres" - do not show nothing
                        if (o is jData.broadcast.Genre && lbl.navigationURL == null)
                        {
                            ret = new RTListLeftSideSubGenre(o as jData.broadcast.Label);
                        }
                        else
                        {
                            ret = new RTListLeftSideItem(o as jData.broadcast.Label);
                        }
                    }
                    else
                    {
                        jData.broadcast.FavList fav = o as jData.broadcast.FavList;
                        if (fav != null)
                        {
                            ret = new RTListLeftSideFavlistItem(fav);
                        }
                        else
                        {
                            ret = new RTListLeftSideOwnItem(o as jData.broadcast.Label);
                        }
                    }
                }
                else
                {
                    if (o is jData.broadcast.Country)
                    {
                        ret = new RTListCountryItem(o as jData.broadcast.Country);
                    }
                    else if (o is jData.broadcast.Genre)
                    {
                        ret = new RTListGenreItem(o as jData.broadcast.Genre);
                    }
                    else if (o is jData.broadcast.Artist)
                    {
                        ret = new RTListArtistItem(o as jData.broadcast.Artist);
                    }
                    else if (o is jData.broadcast.FavList)
                    {
                        ret = new RTFavListItem(o as jData.broadcast.FavList);
                    }
                    else if (o is jData.broadcast.PinnedItem)
                    {
                        ret = new RTListPinbarItem(o as jData.broadcast.PinnedItem);
                    }
                    else
                    {
                        jData.broadcast.Label lbl = o as jData.broadcast.Label;
                        // A label with a non-empty navigation URL becomes a navigable label item.
                        // One with a null or empty URL becomes a static item, the kind the
                        // favorites insertion in ParseNewApiResponse looks for.
                        if (!string.IsNullOrEmpty(lbl.navigationURL))
                        {
                            ret = new RTListLabelItem(lbl);
                        }
                        else
                        {
                            ret = new RTListStaticItem(lbl);
                        }
                    }
                }
            }
            else if (o is jData.broadcast.radio.TrackHistoryListItem)
            {
                ret = new RTHistoryItem(o as jData.broadcast.radio.TrackHistoryListItem);
            }

            // Only results that are RTListItem get the resource name and view path; other results
            // are returned as built.
            if(ret != null && ret is RTListItem)
            {
                (ret as RTListItem).ResourceName = resource;
                (ret as RTListItem).ViewPath = basePath;
            }

            return ret;
        }

        /// <summary>
        /// Keeps the input order and drops elements that convert to null, so the result can be
        /// shorter than the input. For example, three inputs where one is an unknown type give a
        /// two-item list.
        /// </summary>
        private static List<object> JsonListToRTList(List<jData.ListItem> jsonList, bool leftSide, bool ownItems, string resource, string basePath)
        {
            List<object> ret = new List<object>();
            foreach (var item in jsonList)
            {
                var o = JSONItemToRTListItem(item, leftSide, ownItems, resource, basePath);
                if (o != null)
                {
                    ret.Add(o);
                }
            }
            return ret;
        }


        /// <summary>
        /// Skips labels with an invalid navigationTargetType. Artist is tested before Label so
        /// artists keep their own item type; everything else becomes a plain label item.
        /// </summary>
        private static List<RTListItem> JsonToBreadcrumbList(List<jData.broadcast.Label> brdList)
        {
            List<RTListItem> ret = new List<RTListItem>();
            foreach (var o in brdList)
            {
                if (o is jData.broadcast.Label && !jData.ValidateJsonHelper.IsNavigationTargetTypeValid((o as jData.broadcast.Label).navigationTargetType))
                    continue;

                if (o is jData.broadcast.Artist)
                {
                    ret.Add(new RTListArtistItem(o as jData.broadcast.Artist));
                }
                else if (o is jData.broadcast.Label)
                {
                    ret.Add(new RTListLabelItem(o as jData.broadcast.Label));
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses reflection over public and non-public instance properties whose name ends in
        /// _dropTargetForTypes. Each such property must hold a List&lt;string&gt; or null, or else
        /// the cast throws. The key is the name before the suffix; for example,
        /// station_dropTargetForTypes is stored under station.
        /// </summary>
        private static Dictionary<string, List<string>> ExtractDropTargetTypes(object lst)
        {
            var dropSuffix = "_dropTargetForTypes";
            Dictionary<string, List<string>> dropThisTheTargetForTheSetOfTypes = new Dictionary<string, List<string>>();

            foreach (PropertyInfo property in lst.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Where(f => f.Name.EndsWith(dropSuffix)).ToList())
            {
                string propName = property.Name;
                List<string> typesList = ((List<string>)property.GetValue(lst));

                //cut the suffix
                int suffxPos = propName.IndexOf(dropSuffix);
                if (suffxPos != -1)
                    propName = propName.Substring(0, suffxPos);

                dropThisTheTargetForTheSetOfTypes.Add(propName, typesList);
            }

            return dropThisTheTargetForTheSetOfTypes;
        }

        /// <summary>
        /// Always returns a RadioViewServerResponse, typed as object. Null input gives the
        /// constructor defaults, and an unrecognized type gives only the extracted DropTargetTypes.
        /// The using block holds a ScopedTraceNET for the whole parse and disposes it on return.
        /// </summary>
        public static object ParseNewApiResponse(object jsn)
        {
            using (new ScopedTraceNET("ParseNewApiResponse"))
            {
                RadioViewServerResponse ret = new RadioViewServerResponse();
                if (jsn != null)
                {
                    // The drop-target map is read from whichever response type arrived, before the
                    // type-specific branches run.
                    ret.DropTargetTypes = ExtractDropTargetTypes(jsn);

                    if (jsn is SimpleListView)
                    {
                        SimpleListView slstView = jsn as SimpleListView;
                        ret.Revision = slstView.revision;
                        ret.Resource = slstView.resource;
                        ret.BasePath = slstView.basePath;
                        ret.IsSimpleListViewResponse = true;

                        if (slstView.data != null)
                        {
                            // Simple list items are built as right-side, non-own items, and each
                            // label item then gets an OldContext translated from the base path and
                            // its navigation URL.
                            ret.Data = JsonListToRTList(slstView.data, false, false, slstView.resource, ret.BasePath);
                            if (ret.Data != null)
                            {
                                List<RTListItem> itms = ret.Data.OfType<RTListItem>().ToList();
                                foreach (var item in itms)
                                {
                                    if (item is RTListLabelItem)
                                    {
                                        RTListLabelItem label = item as RTListLabelItem;
                                        label.OldContext = RTListLabelItem.TranslateToNewApiToOldContext(ret.BasePath, label.NavigationUrl);
                                    }
                                }
                            }
                        }
                    }
                    else if (jsn is SingleStationEntity)
                    {
                        SingleStationEntity ssEntity = jsn as SingleStationEntity;

                        ret.Revision = ssEntity.revision;
                        ret.Resource = ssEntity.resource;
                        ret.BasePath = ssEntity.basePath;
                        ret.IsBackEnabled = ssEntity.isBackEnabled;

                        // The data goes through the general converter, and the as-cast leaves
                        // StationDetails null when the result is not an RTListServerItem.
                        ret.StationDetails = JSONItemToRTListItem(ssEntity.data, false, false, ssEntity.resource, ret.BasePath) as RTListServerItem;
                    }
                    else if (jsn is SingleStationView)
                    {
                        // Clears idle podcast item states for the RadioSingleStation location
                        // before the new view's fields are filled.
                        PodcastItemsStates.Instance.cleanupIdleItemStates(PodcastItemLocation.RadioSingleStation);

                        SingleStationView ssView = jsn as SingleStationView;
                        ret.Revision = ssView.revision;
                        ret.Resource = ssView.resource;
                        ret.BasePath = ssView.basePath;
                        ret.IsBackEnabled = ssView.isBackEnabled;
                        ret.TotalStationsCount = ssView.allStationsCount;
                        ret.FilterStationsCount = ssView.filteredStationsCount;
                        //only when is pinned is not null 
                        if (ssView.isPinned != null)
                            ret.IsCurrentViewPinned = ssView.isPinned == 1;

                        ret.SearchQuery = ssView.query;
                        ret.IsDeleteFavListEnabled = ssView.isDeleteFavListEnabled;
                        ret.ActiveFavoritesList = ssView.activeFavList;
                        ret.CurrentFavoritesList = ssView.favListName;

                        if (ssView.breadcrumbs != null)
                        {
                            ret.BreadcrumbList = JsonToBreadcrumbList(ssView.breadcrumbs);
                        }

                        // Unlike the SingleStationEntity branch, the station details are wrapped
                        // directly without the type dispatch.
                        ret.StationDetails = new RTListServerItem(ssView.stationDetails);
                    }
                    else if (jsn is BrowseListView)
                    {
                        BrowseListView browseListView = jsn as BrowseListView;
                        if (browseListView != null)
                        {
                            ret.Resource = browseListView.resource;
                            ret.BasePath = browseListView.basePath;
                            ret.Revision = browseListView.revision;
                            ret.IsBackEnabled =  browseListView.isBackEnabled;
                            ret.MassRecordingTitle = browseListView.massrippingTitle;

                            ret.TotalStationsCount = (int)browseListView.allStationsCount;
                            ret.FilterStationsCount = (int)browseListView.filteredStationsCount;
                            ret.MassRecordingUrl = browseListView.massrippingNavigationURL;

                            ret.RestrictionType = browseListView.leftSideMode;
                            ret.RestrictionValues = browseListView.leftSideSelectedItems;
                            ret.OwnItemsRestrictionValues = browseListView.leftSideOwnSelectedItems;

                            ret.Genre = browseListView.Genre;
                            ret.ActiveFavoritesList = browseListView.activeFavList;
                            ret.CurrentFavoritesList = browseListView.favListName;
                            ret.IsDeleteFavListEnabled = browseListView.isDeleteFavListEnabled;
                            if (browseListView.isPinned != null)
                                ret.IsCurrentViewPinned = browseListView.isPinned == 1;

                            ret.SearchQuery = browseListView.query;
                            // Set to normal first so that any BrowseListView subtype not listed
                            // below keeps that value.
                            ret.RadioNavType = eRadioViewNavigationType.normal;
                            ret.RecordingStationsNavigationURL = browseListView.recordingStationsNavigationURL;
                            ret.SuitableForMassripping = browseListView.suitableForMassripping;

                            if (browseListView is HomeListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.main;
                            }
                            else if (browseListView is FavoriteListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.favorite;
                            }
                            else if (browseListView is FavoritesListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.favoritelist_manager;
                            }
                            else if (browseListView is SearchListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.search;
                            }
                            else if (browseListView is RecordingListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.recording;
                            }
                            else if (browseListView is WishListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.wishhunting;
                            }
                            else if (browseListView is BlackListView)
                            {
                                ret.RadioNavType = eRadioViewNavigationType.banned;
                            }

                            // Label items get the same OldContext translation as in the simple
                            // list branch.
                            ret.Data = JsonListToRTList(browseListView.data, false, false, ret.Resource, ret.BasePath);
                            foreach (var item in ret.Data)
                            {
                                if (item is RTListLabelItem)
                                {
                                    RTListLabelItem label = item as RTListLabelItem;
                                    label.OldContext = RTListLabelItem.TranslateToNewApiToOldContext(ret.BasePath, label.NavigationUrl);
                                }
                            }
                            
                            var favListResponse = browseListView as FavoriteListView;
                            var artists = favListResponse?.artists;
                            if (artists?.Count > 0)
                            {
                                // This inserts the favorites list's artists as items without
                                // navigation, before the second static item. For example, Data
                                // [S0, x, S1, y] with artists a1, a2 becomes [S0, x, sep, a1, a2,
                                // sep, S1, y]. With fewer than two static items, the separator and
                                // artists are appended at the end and no closing separator is
                                // added.
                                var staticItem = ret.Data.OfType<RTListStaticItem>().Skip(1).FirstOrDefault(); // search is #0, artists #1
                                var insertIdx = staticItem != null ? ret.Data.IndexOf(staticItem) : ret.Data.Count;
                                ret.Data.Insert(insertIdx++, new RTSeparatorItem());
                                ret.Data.InsertRange(insertIdx, artists.Select(a => new RTListArtistItem_WithoutNavigation(a)));
                                if (staticItem != null)
                                    ret.Data.Insert(ret.Data.IndexOf(staticItem), new RTSeparatorItem());

                            }

                            // set groups only for radios server response
                            BroadcastGroupItem.BuildDebugGroups(ret.Data, browseListView);
                            // An index loop is used because list entries are replaced by
                            // assignment, which a foreach over the same list would not allow. Each
                            // BroadcastGroupItem becomes a new RTListGroupItem at the same
                            // position.
                            for (int i=0; i < ret.Data.Count; ++i)
                            {
                                // set groups only for radios server response
                                if (ret.Data[i] is BroadcastGroupItem)
                                {
                                    ret.Data[i] = new RTListGroupItem();
                                }
                            }

                            // breadcrumbs

                            if (browseListView.breadcrumbs != null)
                            {
                                ret.BreadcrumbList = JsonToBreadcrumbList(browseListView.breadcrumbs);
                            }

                            // restrictions

                            if (browseListView.leftSideItems != null)
                            {
                                // Left-side items are converted with leftSide set, and only
                                // RTListItem results are kept. The own list below differs only by
                                // ownItems being true.
                                List<object> rstrctLst = JsonListToRTList(browseListView.leftSideItems, true, false, ret.Resource, ret.BasePath);
                                if (rstrctLst != null)
                                {
                                    ret.LeftSideList = rstrctLst.OfType<RTListItem>().ToList();
                                }
                            }

                            if (browseListView.leftSideOwnItems != null)
                            {
                                List<object> rstrctLst = JsonListToRTList(browseListView.leftSideOwnItems, true, true, ret.Resource, ret.BasePath);

                                if (rstrctLst != null)
                                {
                                    ret.LeftSideOwnList = rstrctLst.OfType<RTListItem>().ToList();
                                }
                            }

                            // Filters is cleared and rebuilt from the server's filters, so it
                            // holds exactly the filters of this response, or none when the server
                            // sends null.
                            ret.Filters.Clear();
                            if (browseListView.filters != null)
                                browseListView.filters.ForEach(f => { ret.Filters.Add(new ServerSide_Filter(f)); });
                        }
                    }
                }
                return ret;
            }
        }
    
        /// <summary>
        /// Always returns a non-null object. When jsn is not an ExtendedStreambase, all numbers
        /// stay 0 and the mirror list stays empty. Otherwise mirrors are appended and the six
        /// timing values are copied as they are.
        /// </summary>
        public static ExtendedStreamData ParseExtendedStreamBase(object jsn)
        {
            ExtendedStreamData extraData = new ExtendedStreamData();

            jData.broadcaststream.radio.ExtendedStreambase extur = jsn as jData.broadcaststream.radio.ExtendedStreambase;
            if (extur != null)
            {
                extraData.mirrorUrlList.AddRange(extur.mirrors);
                extraData.silenceLength = extur.silenceLength;
                extraData.offsetFromTagChange = extur.offsetFromTagChange;
                extraData.preSearchWindowSize = extur.preSearchWindowSize;
                extraData.postSearchWindowSize = extur.postSearchWindowSize;
                extraData.prePad = extur.prePad;
                extraData.postPad = extur.postPad;
            }
            
            return extraData;
        }
    }

    /// <summary>
    /// A plain holder for the stream settings read by ParseExtendedStreamBase. mirrorUrlList is
    /// created with the object, so it is not null unless code sets it to null.
    /// </summary>
    public class ExtendedStreamData
    {
        public List<string> mirrorUrlList = new List<string>();
        public int silenceLength;
        public int offsetFromTagChange;
        public int preSearchWindowSize;
        public int postSearchWindowSize;
        public int prePad;
        public int postPad;
    }

}
