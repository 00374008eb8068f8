/*
 * Keeps the bindable state of one broadcast list view: the navigation and pin buttons,
 * breadcrumbs, listed items, scroll behavior, search box and tiles panel. updateCommonViewData is
 * the entry point for each server response and copies the view-wide flags from it. setBreadcrumbs,
 * updateItemPinningState and the list setter are fed separately. Most setters go through
 * SetAndNotify so bound controls refresh. The search text uses a one-shot flag, shared between
 * resetSearchTextTo and isSearchAllowed, to tell programmatic changes from typing.
 */
using SolneTor;
using BelsaTra.RSControls;
using System.Collections.Generic;
using System.Linq;
using jData.broadcast;

namespace IxroVex
{
    public class BroadcastViewDataModel : ManagedInterfaces.BindableObject
    {
        public BroadcastViewDataModel()
        {
            // Starts empty until the first response sets it.
            this.CurrentBasePath = string.Empty;            
        }

        public string CurrentBasePath { get; protected set; }
        
        /// <summary>
        /// The back, home and pin values below are only written from updateCommonViewData.
        /// </summary>
        bool isBackNavigationAllowed;
        public bool IsBackNavigationAllowed
        {
            get { return isBackNavigationAllowed; }
            private set
            {
                SetAndNotify(ref isBackNavigationAllowed, value, "IsBackNavigationAllowed");
            }
        }

        bool isHomeNavigationAllowed;
        public bool IsHomeNavigationAllowed
        {
            get { return isHomeNavigationAllowed; }
            private set
            {
                SetAndNotify(ref isHomeNavigationAllowed, value, "IsHomeNavigationAllowed");
            }
        }

        bool isPinButtonEnabled;
        public bool IsPinButtonEnabled 
        {
            get { return isPinButtonEnabled; }
            private set 
            { 
                SetAndNotify(ref isPinButtonEnabled, value, "IsPinButtonEnabled"); 
            }
        }

        int pinnedButtonState;
        public int PinnedButtonState
        {
            get { return pinnedButtonState; }
            private set { SetAndNotify( ref pinnedButtonState, value, "PinnedButtonState" ); }
        }

        #region data queried from the server for this view

        /// <summary>
        /// Starts as an empty list. A response may replace it with null, which isDropTargetForType
        /// treats as accepting nothing.
        /// </summary>
        private List<string> dropTargetForTypes = new List<string>();
        public bool isDropTargetForType( string type )
        {
            if (null != dropTargetForTypes)
            {
                return dropTargetForTypes.Contains(type);
            }
            else
            {
                return false;
            }
        }
        
        public void updateCommonViewData(jData.broadcast.ListView response)
        {
            // Episode list responses skip this whole block, so the base path, back/home flags, pin
            // state and drop types keep the values of the previous view.
            if (!(response is jData.broadcast.podcast.EpisodeListView) ) // this should not be used/overwritten by episode view, it uses the podcasts value instead!            
            {
                this.CurrentBasePath = response.basePath;

                this.IsBackNavigationAllowed = response.isBackEnabled;
                // Home navigation is offered everywhere except on the home view itself.
                this.IsHomeNavigationAllowed = !response.isHome;
                // The pin button is enabled whenever the response carries a pin value; its state
                // is that value, or 0 when the value is absent.
                this.IsPinButtonEnabled = response.isPinned.HasValue;
                this.PinnedButtonState = (response.isPinned ?? 0);

                this.dropTargetForTypes = response.data_dropTargetForTypes;
            }
            // Browse responses push their query into the search box through resetSearchTextTo,
            // which may leave the box unchanged.
            if( response is BrowseListView )    resetSearchTextTo( ( response as BrowseListView ).query );

            // Runs last, after the new values are stored, and only when a tiles panel has been
            // attached.
            if (null != CurrentTilesItemsPanel)
            {
                CurrentTilesItemsPanel.setDoNOTcomputeSizeOfItems(false /*not donotcompute => please compute */, "response from server");
            }
        }

        #endregion

        #region GUI

            #region GUI: Pin Buttons State
                
                /// Dataholder for Window IsItemPinningEnabled and IsItemUnpinningEnabled (Bindings and Functions in GUI.xaml.cs)
                bool isItemPinningEnabled;
                public bool IsItemPinningEnabled
                {
                    get { return isItemPinningEnabled; }
                    private set { SetAndNotify(ref isItemPinningEnabled, value, "IsItemPinningEnabled"); }
                }

                bool isItemUnpinningEnabled;
                public bool IsItemUnpinningEnabled
                {
                    get { return isItemUnpinningEnabled; }
                    private set { SetAndNotify(ref isItemUnpinningEnabled, value, "IsItemUnpinningEnabled"); }
                }

                /// Dataholder for Main Window & HomeView Buttons PinButton and UnpinButton (Bindings and Functions in GUI.xaml.cs)
                public void updateItemPinningState(BroadcastLabelItem item)
                {
                    // A null or non-pinnable item disables both buttons. A pinnable item enables
                    // exactly one of them: pin when it is unpinned, unpin when it is pinned.
                    if (item != null && item.Is_Pinnable)
                    {
                        this.IsItemPinningEnabled = !item.Is_Pinned;
                        this.IsItemUnpinningEnabled = item.Is_Pinned;
                    }
                    else
                    {
                        this.IsItemPinningEnabled = false;
                        this.IsItemUnpinningEnabled = false;
                    }
                }
            #endregion Pin Buttons State

            #region GUI: BreadCrumbs
                private List<BreadcrumbItem> breadcrumbs;

                public List<BreadcrumbItem> Breadcrumbs
                {
                    get { return this.breadcrumbs; }
                    set
                    {
                        // Stored by reference. The arrow flag is then cleared on index 0, which
                        // after the reversal in setBreadcrumbs is the last label the server sent.
                        this.breadcrumbs = value;
                        if (this.breadcrumbs != null && this.breadcrumbs.Count > 0)
                        {                            
                            breadcrumbs[0].ShowArrowAfterBreadcrumb = false; //no arrow for the FIRST breadcrumb
                        }
                        Notify("Breadcrumbs");
                    }
                }

                public void setBreadcrumbs(List<Label> breadcrumbs, System.Action<BreadcrumbItem> actionOnClicked)
                {
                    if (breadcrumbs == null)
                    {
                        this.Breadcrumbs = null;
                    }
                    else
                    {
                        // Every item shares the same click callback. Reversing puts the server's
                        // last label first: labels A, B, C become items C, B, A, and the setter
                        // then hides the arrow on C.
                        this.Breadcrumbs = breadcrumbs.Select(label => new BreadcrumbItem(label, actionOnClicked)).Reverse().ToList();
                    }
                }
             #endregion BreadCrumbs
              

            #region GUI: ListBox Items & Autoscroll & Search
                #region ListBox Items

                    /// <summary>
                    /// Starts as an empty list, not null.
                    /// </summary>
                    private List<object> currentListData = new List<object>();
                    /// <summary>
                    /// List of all Broadcasts in the current selection / current layer / current view
                    /// </summary>
                    public List<object> CurrentListData
                    {
                        get { return currentListData; }
                        set
                        {
                            SetAndNotify(ref currentListData, value, "CurrentListData");
                        }
                    }
                #endregion ListBox Items

                #region ListBox Autoscroll

                    private BelsaTra.RSControls.ListBoxBehaviors.Autoscroll listBoxAutoscrollType = BelsaTra.RSControls.ListBoxBehaviors.Autoscroll.ScrollToTop;
                    public BelsaTra.RSControls.ListBoxBehaviors.Autoscroll ListBoxAutoscrollType
                    {
                        get { return listBoxAutoscrollType; }
                        set
                        {
                            SetAndNotify( ref listBoxAutoscrollType, value, "ListBoxAutoscrollType" );
                        }
                    }
                #endregion ListBox Autoscroll

                #region Search Text

                    private string searchText = string.Empty;
                    public string SearchText
                    {
                        get { return searchText; }
                        set
                        {
                            SetAndNotify( ref searchText, value, "SearchText" );
                        }
                    }

                    bool ignoreSearchTextChange = false;
                    public virtual void resetSearchTextTo( string newText )
                    {
                        // Unchanged text does nothing, and no flag is set.
                        if( SearchText != newText )
                        {
                            // Example: "" to "jazz" or "jazz" to "" sets the flag and assigns the
                            // text, while "rock" to "jazz" changes nothing, so the box keeps what
                            // it shows.
                            if( string.IsNullOrEmpty( SearchText ) || string.IsNullOrEmpty( newText ) ) // only ignore search, if last one or new one is empty - if seach text alreay exists it has to search
                            {
                                ignoreSearchTextChange = true;
                                // The flag is raised before the assignment, so it is already set
                                // when the change notification goes out.
                                SearchText = newText;
                            }
                        }
                    }

                    /// needed to check for subViews happening because of the textbox attached property.
                    public virtual bool isSearchAllowed()
                    {
                        // Consumes the flag: the first call after a programmatic reset returns
                        // false and clears it, and every later call returns true until the next
                        // reset.
                        if( ignoreSearchTextChange ) { ignoreSearchTextChange = false; return false; }
                        return true;
                    }
                #endregion Search Text

            #endregion ListBox Items & Autoscroll & Search

            #region GUI: Tiles layout related

                /// <summary>
                /// Created with the model and exposed without a setter, so the same instance lives
                /// as long as this model.
                /// </summary>
                private BroadcastViewsTilesInfo tilesInfo = new BroadcastViewsTilesInfo();
                public BroadcastViewsTilesInfo TilesInfo { get { return tilesInfo; } }                     
                                 
                private VirtualWrapPanelWithTilesAndLines currentTilesItemsPanel;
                public VirtualWrapPanelWithTilesAndLines CurrentTilesItemsPanel 
                { 
                    get { return currentTilesItemsPanel; }
                    set
                    {
                        // The virtual hook runs on every assignment, including null.
                        currentTilesItemsPanel = value;

                        setUseExtraLargeTileWidthInCurrentPanel();
                    }
                }
                /// <summary>
                /// Empty here, so the base model does nothing when a panel is attached; overriding
                /// classes are called with the new panel already stored.
                /// </summary>
                protected virtual void setUseExtraLargeTileWidthInCurrentPanel()
                {

                }

                public bool DisableComputeItemsSizeOnResize = true;

            #endregion GUI: Tiles layout related

        #endregion
    }
}
