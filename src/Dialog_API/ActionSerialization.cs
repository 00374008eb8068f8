/*
 * Stores one pending navigation action in the shared NotifierConfig instance and later turns it
 * back into an object. toRegistry first wipes every action field, then writes only the fields that
 * belong to the item's runtime type. fromRegistry reads the tab type, rebuilds a
 * BroadcastNavigation or one of the music search items, and wipes the fields again. The fields
 * therefore act as a one-shot slot: each write replaces any earlier action, and each read consumes
 * it, whether or not an object could be rebuilt.
 */
using System;
using ManagedInterfaces;

namespace Dialog_API 
{
	public class ActionSerialization {
		public static bool toRegistry(Object item) {
            // Clearing first keeps fields from a different action type, such as a compilation UID,
            // from leaking into this one; fromRegistry decides the item kind by which UID is
            // non-empty.
            ActionSerialization.clearRegistryEntries();

            bool bOK = true;

            // The type tests run in a fixed order and the first match wins; a null or unrecognised
            // item falls through to bOK = false, leaving every field in its cleared state.
            BroadcastNavigation navigatetoItem = item as BroadcastNavigation;
		    if (null != navigatetoItem) {
                // Only the tab and URL are written; the search tab type keeps its cleared value,
                // which the radio, podcast and TV cases in fromRegistry do not read.
                ManagedConfig.NotifierConfig.Instance.Action_TabType = (int)navigatetoItem.getTormeraTab();
                ManagedConfig.NotifierConfig.Instance.Action_RadioNavigationUrl = navigatetoItem.NavigationURL;
		    }
		    else {
		        MusicSearchArtist artistItem = item as MusicSearchArtist;
		        if (null != artistItem) {
                    ManagedConfig.NotifierConfig.Instance.Action_TabType = (int)artistItem.getAudialTab();
                    ManagedConfig.NotifierConfig.Instance.Action_SearchTabType = (int)artistItem.getSubTab();
                    ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistUID = artistItem.ArtistUID;
                    ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistName = artistItem.ArtistName;
		        }
		        else {
                    MusicSearchArtistTrack artistTrackItem = item as MusicSearchArtistTrack;
                    if (null != artistTrackItem) {
                        ManagedConfig.NotifierConfig.Instance.Action_TabType = (int)artistTrackItem.getAudialTab();
                        ManagedConfig.NotifierConfig.Instance.Action_SearchTabType = (int)artistTrackItem.getSubTab();
                        ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistUID = artistTrackItem.ArtistUID;
                        ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistName = artistTrackItem.ArtistName;
                        // A track also stores its artist, so both UIDs come back on reading; there
                        // the track UID takes precedence over the artist UID.
                        ManagedConfig.NotifierConfig.Instance.Action_Search_TrackUID = artistTrackItem.ArtistTrackUID;
                        ManagedConfig.NotifierConfig.Instance.Action_Search_TrackName = artistTrackItem.TrackName;
                    }
                    else {
                        MusicSearchCompilation compilationItem = item as MusicSearchCompilation;
                        if (null != compilationItem) {
                            ManagedConfig.NotifierConfig.Instance.Action_TabType = (int)compilationItem.getAudialTab();
                            ManagedConfig.NotifierConfig.Instance.Action_SearchTabType = (int)compilationItem.getSubTab();
                            ManagedConfig.NotifierConfig.Instance.Action_Search_CompilationUID = compilationItem.CompilationUID;
                            ManagedConfig.NotifierConfig.Instance.Action_Search_CompilationName = compilationItem.CompilationName;
                        }
                        else {
                            bOK = false;
                        }
                    }   
		        }
		    }

		    return bOK;
		}

        public static Object fromRegistry() {
            Object returnObj = null;

            ManagedConfig.NotifierConfig config = ManagedConfig.NotifierConfig.Instance;
            // A stored value not defined in TormeraTabViews skips reconstruction, so null is
            // returned while the fields are still cleared below.
            if (Enum.IsDefined(typeof(TormeraTabViews), config.Action_TabType)) {
                TormeraTabViews tabType = (TormeraTabViews)config.Action_TabType;
                switch (tabType) {
                case TormeraTabViews.RADIO:
                    // The three broadcast cases share the stored URL and differ only in the
                    // literal target area they set.
                    returnObj = new BroadcastNavigation() { NavigationTargetArea = "Radio", NavigationURL = config.Action_RadioNavigationUrl };
                    break;
                case TormeraTabViews.PODCAST:
                    returnObj = new BroadcastNavigation() { NavigationTargetArea = "Podcast", NavigationURL = config.Action_RadioNavigationUrl };
                    break;
                case TormeraTabViews.TV:
                    returnObj = new BroadcastNavigation() { NavigationTargetArea = "Fernsehen", NavigationURL = config.Action_RadioNavigationUrl };
                    break;
                case TormeraTabViews.MUSIC:
                case TormeraTabViews.WISHES:
                case TormeraTabViews.MOVIES: {
                        // The item kind is chosen by which UID is non-empty, checked compilation
                        // first, then track, then artist: with both a compilation UID and a track
                        // UID stored, a compilation is returned. If none is set, or the search tab
                        // type is undefined, the result stays null.
                        if (Enum.IsDefined(typeof(SearchMusic.SearchTabType), config.Action_SearchTabType)) {
                            string openTab = MusicSearchItem.getOpenTabValue(tabType, (SearchMusic.SearchTabType)config.Action_SearchTabType);
                            if (!string.IsNullOrEmpty(config.Action_Search_CompilationUID)) {
                                returnObj = new MusicSearchCompilation() {
                                    OpenTab = openTab,
                                    CompilationUID = config.Action_Search_CompilationUID,
                                    CompilationName = config.Action_Search_CompilationName
                                };
                            }
                            else {
                                if (!string.IsNullOrEmpty(config.Action_Search_TrackUID)) {
                                    returnObj = new MusicSearchArtistTrack() {
                                        OpenTab = openTab,
                                        ArtistTrackUID = config.Action_Search_TrackUID,
                                        TrackName = config.Action_Search_TrackName,
                                        ArtistUID = config.Action_Search_ArtistUID,
                                        ArtistName = config.Action_Search_ArtistName
                                    };

                                }
                                else {
                                    if (!string.IsNullOrEmpty(config.Action_Search_ArtistUID)) {
                                        returnObj = new MusicSearchArtist() {
                                            OpenTab = openTab,
                                            ArtistUID = config.Action_Search_ArtistUID,
                                            ArtistName = config.Action_Search_ArtistName
                                        };
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }

            // Runs on every path, including when nothing was rebuilt, so a stored action is
            // returned at most once.
            ActionSerialization.clearRegistryEntries();
            return returnObj;
        }

        private static void clearRegistryEntries() {
            // Resets every action field, including those the current item type never writes, so
            // the string checks in fromRegistry see empty values.
            ManagedConfig.NotifierConfig.Instance.Action_TabType = -1;
            ManagedConfig.NotifierConfig.Instance.Action_RadioNavigationUrl = string.Empty;
            ManagedConfig.NotifierConfig.Instance.Action_SearchTabType = -1;
            ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistUID = string.Empty;
            ManagedConfig.NotifierConfig.Instance.Action_Search_ArtistName = string.Empty;
            ManagedConfig.NotifierConfig.Instance.Action_Search_TrackUID = string.Empty;
            ManagedConfig.NotifierConfig.Instance.Action_Search_TrackName = string.Empty; 
            ManagedConfig.NotifierConfig.Instance.Action_Search_CompilationUID = string.Empty;
		    ManagedConfig.NotifierConfig.Instance.Action_Search_CompilationName = string.Empty;        
        }
	}

}
