using System;
using System.Collections.Generic;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;

namespace MediaManager.TabMusic {

	/// <summary>
	/// Represents a navigation history item for the music tab
	/// </summary>
	public class MoHistoryItem : Music.HistoryItem {

        protected static Dictionary<ViewDisplayTypes, string> tabNames;

        /// <summary>
        /// Display names are loaded once per process. Tab types not listed here get a null TabName.
        /// </summary>
        static MoHistoryItem() {
            tabNames = new Dictionary<ViewDisplayTypes, string>();
            tabNames[ViewDisplayTypes.TABULAR_BACKVIEW] = GUIUtils.GetStringResource("MoTab_FileViews_Tab_Overview");
            tabNames[ViewDisplayTypes.RICHLIST] = GUIUtils.GetStringResource("MoTab_FileViews_Tab_RichList");
            tabNames[ViewDisplayTypes.COLUMN_TABLE] = GUIUtils.GetStringResource("MoTab_FileViews_Tab_ColumnTable");
            tabNames[ViewDisplayTypes.NEWS] = GUIUtils.GetStringResource("MoTab_FileViews_Tab_News");
        }

		/// <summary>
		/// Create a new Music navigation item 
		/// </summary>
		/// <param name="proposalItem">Selected item that should be displayed</param>
		/// <param name="tabType">the tab type, e.g. ViewDisplayTypes.RICHLIST</param>
		public MoHistoryItem(SearchProposalItem proposalItem, ViewDisplayTypes tabType) : base(proposalItem) {
			TabType = tabType;
		}

		public ViewDisplayTypes TabType { get; }

        public override string TabName {
            get {
                string result;
                if(!tabNames.TryGetValue(TabType, out result))
                    return null;
                return result;
            }
        }

		public override bool IsSameHistoryItem(Music.HistoryItem other) {
			// A history item counts as the same only for the same tab type. A non-MoHistoryItem
			// compares against null and fails.
			return Object.Equals(TabType, (other as MoHistoryItem)?.TabType)
				&& base.IsSameHistoryItem(other);
		}
	}
}
