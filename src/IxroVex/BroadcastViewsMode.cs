/*
 * Keeps one shared view style for broadcast lists and exposes one boolean per list box style for
 * bindings. ViewMode is read from and written back to the common config once setConfig supplies
 * it; before that, changes stay in memory only. Changing IsRadioTab or ViewMode re-notifies every
 * derived style flag, because the RadioTiles mode shows as spaced tiles outside the radio tab and
 * as radio tiles inside it. BroadcastViewsTilesInfo only carries two per-row tile counts.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace IxroVex
{
    public class BroadcastViewsTilesInfo
    {
        public BroadcastViewsTilesInfo()
        {
            // Both counts start at 1 rather than the default 0.
            this.RowTilesCount_WithoutLeftSide = this.RowTilesCount_IncludingLeftSide = 1;
        }

        /// <summary>
        /// Tiles per row in Radio Station view
        /// </summary>
        public int RowTilesCount_WithoutLeftSide { get; set; }

        /// <summary>
        /// Tiles per row in Radio Station view
        /// </summary>
        public int RowTilesCount_IncludingLeftSide { get; set; }
    }

    public class BroadcastViewsMode : BindableObject
    {
        public enum ViewAs
        {
            SmallTiles,
            SpacedTiles,
            LargeTiles,
            List,
            RadioTiles
        }

        private bool isRadioTab;
        private ICommonConfig config;
        private ViewAs viewDisplayStyle;

        public static BroadcastViewsMode Instance { get; private set; }

        static BroadcastViewsMode()
        {
            Instance = new BroadcastViewsMode();
            // The backing field is already false here, so this assignment changes nothing and
            // raises no notification.
            Instance.IsRadioTab = false;
        }

        public bool IsRadioTab
        {
            get { return isRadioTab; }
            set
            {
                if (value != isRadioTab)
                {
                    isRadioTab = value;
                    Notify("IsRadioTab");
                    // Every style flag below reads IsRadioTab, so each is re-notified along with
                    // ViewMode, even though ViewMode's value itself is unchanged.
                    Notify("ViewMode");

                    Notify("IsListBoxStyle_AsList");
                    Notify("IsListBoxStyle_SmallTiles");
                    Notify("IsListBoxStyle_SpacedTiles");
                    Notify("IsListBoxStyle_LargeTiles");
                    Notify("IsListBoxStyle_RadioTiles");
                }
            }
        }

        public void setConfig(ICommonConfig config)
        {
            this.config = config;
            // An out-of-range stored int is ignored and the current mode stays. A valid value goes
            // through the ViewMode setter, which writes to config and notifies only if it differs
            // from the current mode.
            if (Enum.IsDefined(typeof (ViewAs), config.BroadcastViewsCurrentTilesMode))
                this.ViewMode = (ViewAs) config.BroadcastViewsCurrentTilesMode;
        }

        public ViewAs ViewMode
        {
            get { return viewDisplayStyle; }
            set
            {
                if (viewDisplayStyle != value)
                {
                    viewDisplayStyle = value;
                    // Without a config, the mode still changes and notifies but is not persisted.
                    if (config != null)
                        config.BroadcastViewsCurrentTilesMode = (int) value;

                    Notify("ViewMode");
                    Notify("IsListBoxStyle_AsList");
                    Notify("IsListBoxStyle_SmallTiles");
                    Notify("IsListBoxStyle_SpacedTiles");
                    Notify("IsListBoxStyle_LargeTiles");
                    Notify("IsListBoxStyle_RadioTiles");
                }
            }
        }

        public bool IsListBoxStyle_AsList
        {
            get { return ViewMode == ViewAs.List; }
        }

        public bool IsListBoxStyle_SmallTiles
        {
            get { return ViewMode == ViewAs.SmallTiles; }
        }

        public bool IsListBoxStyle_SpacedTiles
        {
            // Example: ViewMode RadioTiles with IsRadioTab false gives true here and false in
            // IsListBoxStyle_RadioTiles; with IsRadioTab true it is the reverse. In every mode
            // exactly one style flag is true.
            get { return (!IsRadioTab && ViewMode == ViewAs.RadioTiles) || ViewMode == ViewAs.SpacedTiles; }
        }

        public bool IsListBoxStyle_LargeTiles
        {
            get { return ViewMode == ViewAs.LargeTiles; }
        }

        public bool IsListBoxStyle_RadioTiles
        {
            get { return (isRadioTab && ViewMode == ViewAs.RadioTiles); }
        }
    }
}
