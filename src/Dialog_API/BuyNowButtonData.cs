/*
 * Plain data classes for the dialog feature. They cover buy-now and update button states, action
 * descriptions with their navigation and search targets, small holders that pair a feature or
 * action ID with client info, and the UpdateBlock that groups per-area dialog descriptions. Most
 * classes are bare public fields with defaults. The only logic maps navigation strings to tabs and
 * sub tabs and back, using exact, case-sensitive comparisons.
 */
using IxroVex;
using IxroVex.TormeraServerAPI;
using jData.media;
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using BelsaTra.Utils;

namespace Dialog_API
{
    public class BuyNowButtonData
    {
        public BuyNowButtonData()
        {
            // A new button starts in the eNever state, with no caption or tooltip, and disabled.
            state = EnumBuyNowButtonStateType.eNever;
        }

        public EnumBuyNowButtonStateType state;
        public string caption;
        public string tooltip;
        public bool isEnabled;
    }


    public class UpdateButtonData
    {
        public UpdateButtonData()
        {
            // Hidden until a caller turns it on.
            IsVisible = false;
        }

        public bool IsVisible;
        public string Caption;
        public string Tooltip;
    }

    public class ActionDescriptionObject
    {
        public int type;
        public ActionIDObject ActionID;
        public string targetUrl;
        public CDialogDescription DialogDescription;
        public BroadcastNavigation BroadcastNavigation;
        public MusicSearchArtist MusicSearchArtist;
        public MusicSearchArtistTrack MusicSearchArtistTrack;
        public MusicSearchCompilation MusicSearchCompilation;
    }

    public class BroadcastNavigation
    {
        public string NavigationURL;
        public string NavigationTargetType;
        public string NavigationTargetArea;

        /// <summary>
        /// Matches NavigationTargetArea exactly: "Radio" gives btnRadio, "Podcast" gives btnPodcast
        /// and "Fernsehen" gives btnTV. Anything else, including other casing, gives etbsNONE, and
        /// a null area throws.
        /// </summary>
        public ETabButtonsSelection getTormeraTab()
        {
            if (NavigationTargetArea.Equals("Radio"))
                return ETabButtonsSelection.btnRadio;
            if (NavigationTargetArea.Equals("Podcast"))
                return ETabButtonsSelection.btnPodcast;
            if (NavigationTargetArea.Equals("Fernsehen"))
                return ETabButtonsSelection.btnTV;

            return ETabButtonsSelection.etbsNONE;
        }
    }

    public class MusicSearchItem
    {
        /// <summary>
        /// Holds one of six tab codes and is the shared base of the artist, track and compilation
        /// search targets.
        /// </summary>
        public string OpenTab;

        public ETabButtonsSelection getAudialTab()
        {
            // Each code begins with "MusicSearch" or "MusicWishes", and that prefix picks the main
            // tab; for example, "MusicWishesTopArtists" gives btnMusicWishes. A null OpenTab
            // throws here and in getSubTab.
            if (OpenTab.Equals("MusicSearchSearch") || OpenTab.Equals("MusicSearchTopSongs") || OpenTab.Equals("MusicSearchTopArtists"))
                return ETabButtonsSelection.btnMusicSearch;

            if (OpenTab.Equals("MusicWishesSearch") || OpenTab.Equals("MusicWishesTopSongs") || OpenTab.Equals("MusicWishesTopArtists"))
                return ETabButtonsSelection.btnMusicWishes;

            return ETabButtonsSelection.etbsNONE;
        }

        public SearchMusic.SearchTabType getSubTab()
        {
            // Only the suffix picks the sub tab, so both prefixes map alike. "Search" gives
            // Search, "TopSongs" gives Charts and "TopArtists" gives TopArtists; unknown codes
            // give NoSelection.
            if (OpenTab.Equals("MusicSearchSearch"))
                return SearchMusic.SearchTabType.Search;
            if (OpenTab.Equals("MusicSearchTopSongs"))
                return SearchMusic.SearchTabType.Charts;
            if (OpenTab.Equals("MusicSearchTopArtists"))
                return SearchMusic.SearchTabType.TopArtists;

            if (OpenTab.Equals("MusicWishesSearch"))
                return SearchMusic.SearchTabType.Search;
            if (OpenTab.Equals("MusicWishesTopSongs"))
                return SearchMusic.SearchTabType.Charts;
            if (OpenTab.Equals("MusicWishesTopArtists"))
                return SearchMusic.SearchTabType.TopArtists;

            return SearchMusic.SearchTabType.NoSelection;
        }

        /// <summary>
        /// The OpenTab text for a tab and sub tab, the reverse of getAudialTab and getSubTab;
        /// null when the pair has no text.
        /// </summary>
        public static string getOpenTabValue(TormeraTabViews tab, SearchMusic.SearchTabType subTab)
        {
            // Every tab except WISHES gets the search prefix. Example: (WISHES, Charts) gives
            // "MusicWishesTopSongs", which getAudialTab maps to btnMusicWishes and getSubTab back
            // to Charts. NoSelection falls through to the default.
            string prefix = tab == TormeraTabViews.WISHES ? "MusicWishes" : "MusicSearch";
            switch (subTab)
            {
                case SearchMusic.SearchTabType.Search: return prefix + "Search";
                case SearchMusic.SearchTabType.Charts: return prefix + "TopSongs";
                case SearchMusic.SearchTabType.TopArtists: return prefix + "TopArtists";
                default: return null;
            }
        }
    }

    public class MusicSearchArtist : MusicSearchItem
    {
        public string ArtistUID;
        public string ArtistName;
    }

    public class MusicSearchArtistTrack : MusicSearchItem
    {
        public string ArtistTrackUID;
        public string ArtistUID;
        public string ArtistName;
        public string TrackName;
    }

    public class MusicSearchCompilation : MusicSearchItem
    {
        public string CompilationUID;
        public string CompilationName;
    }

    /// <summary>
    /// Internal to this assembly, like GetActionData; it pairs a feature number and name with
    /// client info.
    /// </summary>
    class RestrictedFeatureData
    {
        public int feature;
        public string featurename;
        public CClientInfo ClientInfo;
    }

    class GetActionData
    {
        public ActionIDObject ActionID;
        public CClientInfo ClientInfo;
    }

    public class UpdateBlockUpdate
    {
        /// <summary>
        /// The state defaults to 0, and the texts default to empty strings rather than null.
        /// </summary>
        public int UpdateButtonState;
        public string UpdateButtonText = "";
        public string UpdateButtonTooltip = "";
        public CDialogDescription DialogDescription;
    }

    public class UpdateBlockBuynow
    {
        /// <summary>
        /// Defaults to -1, unlike the update block's 0; the texts also start empty rather than
        /// null.
        /// </summary>
        public int BuynowButtonState = -1;
        public int BuynowAtStartup;
        public int BuynowAtEnd;
        public string BuynowButtonText = "";
        public string BuynowButtonTooltip = "";
        public CDialogDescription DialogDescription;
    }

    public class UpdateBlockAdditional
    {
        public int AdditionalDlg;
        public CDialogDescription DialogDescription;
    }

    public class ActionIDObject
    {
        public string source;
        public string uid;
        /// <summary>
        /// Defaults to true, so an action closes the dialog on click unless the data says
        /// otherwise.
        /// </summary>
        public bool closeDlgOnClick = true;
    }

    public class UpdateBlockContextMenu
    {
        public string MenuText1;
        public ActionIDObject ActionID;
        public bool IsBold;
    }

    public class UpdateBlockWebCtrl
    {
        public CDialogDescription DialogDescription;
    }

    public class UpdateBlockMusicZoom
    {
        public CDialogDescription DialogDescription;
    }

    /// <summary>
    /// Groups one section per area. FooterInfo, AppAdInfo and DashboardInfo share
    /// UpdateBlockWebCtrl, the type that WebCtrlDataModel.Data takes. Passing a null section to
    /// Data makes that model hide itself, because HasData fails.
    /// </summary>
    public class UpdateBlock
    {
        public UpdateBlockUpdate Update;
        public UpdateBlockBuynow Buynow;
        public UpdateBlockAdditional AdditionalDlg;
        public List<UpdateBlockContextMenu> ContextMenu;
        public UpdateBlockWebCtrl FooterInfo;
        public UpdateBlockWebCtrl AppAdInfo;
        public UpdateBlockWebCtrl DashboardInfo;
        public UpdateBlockMusicZoom MusicZoomInfo;
    }
}
