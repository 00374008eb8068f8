/*
 * Bindable view state for the search results screen: result counts, search-running flags, the
 * plugin wait, the filter toolbar, the record choice and context-menu items. SetIsSearching
 * combines the GUI search, background search and user-cancel flags into IsSearching under a lock.
 * It applies an update only when its log id starts with the current SearchLogId, which
 * UpdateSearchLogId regenerates for each search, so callbacks tagged with an older id are logged
 * and ignored. The record choice is written back to the search config whenever it changes.
 */
using BelsaTra.Utils;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using jData;
using IxroVex;
using ManagedInterfaces;

namespace SearchMusic
{
	public class SearchResultsDataModel : SearchMusicDataModelBase
	{
        /// <summary>
        /// -1 means "not yet known"; SearchResultsCount shows "0" until both counts are set.
        /// </summary>
        private int visibleResultsCount = -1;
        private int totalResultsCount = -1;

		private bool isSearchNormalView;
		private bool isGuiSearchRunning;
		private bool isBackgroundSearchRunning;
		private bool isSearchCancelledByTheUser;

		private bool waitingForPluginsInitialization = true;
		private bool isSearchTrackOrArtistEnabled;
		private bool isFilterToolbarVisible;

		private bool isCurrentSelectionRecordable;
		private string recordButtonContent = string.Empty;
		private int recordButtonIconState;
		private RecordChoiceType recordChoice;

		private bool menuItemRecordNormallyVisible;

		private bool isStopRecordingButtonVisible;

		private bool menuItemRecordVideoAsAudioVisible;
		private bool menuItemPlayStopEnabled;

		private object menuItemPlayStopHeader = string.Empty;

		private bool menuItemLinkToPlayerEnabled;

		private bool menuItemLinkToPlayerVisible;

		public SearchResultsDataModel()
			: base(true)
		{
			SearchLogId = string.Empty;
			RecordChoice = EnumUtil<RecordChoiceType>.SafeCast(ManagedConfig.CSearchMusicConfig.Instance.RecordChoice, RecordChoiceType.None);
			Filter = new SearchResultFilter();
		}

		public bool IsSearchNormalView
		{
			get { return isSearchNormalView; }
			set { SetAndNotify(ref isSearchNormalView, value, "IsSearchNormalView"); }
		}

		public override void switchNormalView(bool toNormalView)
		{
			IsSearchNormalView = toNormalView;
		}

		public int VisibleResultsCount
		{
			set { SetAndNotify(ref visibleResultsCount, value, "VisibleResultsCount", "SearchResultsCount"); }
		}

		public int TotalResultsCount
		{
			set { SetAndNotify(ref totalResultsCount, value, "TotalResultsCount", "SearchResultsCount"); }
		}

		/// <summary>
		/// For example, 12 visible and 40 total gives "12/40".
		/// </summary>
		public string SearchResultsCount
		{
			get
			{
				if (visibleResultsCount < 0 || totalResultsCount < 0)
				{
					return "0";
				}
				else
				{
					return string.Format("{0}/{1}", visibleResultsCount, totalResultsCount);
				}
			}
		}

        public void SetGuiSearchRunning(bool isGuiSearching, string logId)
		{
            SetIsSearching(isGuiSearching, null, null, logId);
		}

        public void SetBackgroundSearchRunning(bool isBgSearching, string logId)
		{
            SetIsSearching(null, isBgSearching, null, logId);
		}

        public void SetSearchCancelledByTheUser(bool userHasCancelled, string logId)
		{
            SetIsSearching(null, null, userHasCancelled, logId);
		}

		/// <summary>
		/// Each null argument leaves its flag untouched. The lock keeps the flag updates, the
		/// IsSearching result and the SearchLogId check consistent with UpdateSearchLogId.
		/// </summary>
		private void SetIsSearching(bool? isGuiSearching, bool? isBgSearching, bool? userHasCancelled, string logId)
		{
            var stateLog = new StringBuilder(256);

            stateLog.Append(logId)
                .Append(" SetIsSearching: ");

			lock (this)
			{
				// While SearchLogId is empty, any non-empty logId passes, because StartsWith with
				// an empty string is true.
				if (!string.IsNullOrEmpty(logId) && logId.StartsWith(SearchLogId))
				{
                    stateLog.Append("GUI.searching:").Append(isGuiSearchRunning);
					if (isGuiSearching.HasValue)
					{
						isGuiSearchRunning = isGuiSearching.Value;
                        stateLog.Append("->").Append(isGuiSearchRunning);
					}

					stateLog.Append(", BG.searching:").Append(isBackgroundSearchRunning);
					if (isBgSearching.HasValue)
					{
						// When a background search ends and no GUI search is running, the cancel
						// flag is forced back to false, overriding any value the caller passed.
						if (!isGuiSearchRunning && isBackgroundSearchRunning && !isBgSearching.Value)
						{
							userHasCancelled = false;
						}

						isBackgroundSearchRunning = isBgSearching.Value;
                        stateLog.Append("->").Append(isBackgroundSearchRunning);

						if (isBackgroundSearchRunning && isSearchCancelledByTheUser)
						{
                            Logger.Instance().WriteLog(LogLevels.Warning, 
                                logId + " SetIsSearching: User Cancelled, BUT BG search STILL running");
						}
					}

					stateLog.Append(", user.cancelled:").Append(isSearchCancelledByTheUser);
					if (userHasCancelled.HasValue)
					{
						isSearchCancelledByTheUser = userHasCancelled.Value;
                        stateLog.Append("->").Append(isSearchCancelledByTheUser);
					}

					// For example, GUI false and background true give true, but a set cancel flag
					// turns the result false.
					IsSearching = (isBackgroundSearchRunning || isGuiSearchRunning) && !isSearchCancelledByTheUser;
				}
				else
				{
                    stateLog.Append("LOG ID has changed to: ").Append(SearchLogId);
				}

                stateLog.Append(" => SEARCH RUNNING: ").Append(IsSearching);
			}

            Logger.Instance().WriteLog(LogLevels.Debug, stateLog.ToString());
		}

		/// <summary>
		/// Sets both counts to 0, so the display becomes "0/0" instead of "0".
		/// </summary>
		public override void clearSearchDataModel(bool alsoClearAlbums)
		{
			base.clearSearchDataModel(alsoClearAlbums);
			VisibleResultsCount = 0;
			TotalResultsCount = 0;
			FirstArtistCover = null;
		}

		public bool WaitingForPluginsInitialization
		{
			get { return waitingForPluginsInitialization; }
			set { SetAndNotify(ref waitingForPluginsInitialization, value, "WaitingForPluginsInitialization"); }
		}

		public bool IsSearchTrackOrArtistEnabled
		{
			get { return isSearchTrackOrArtistEnabled; }
			set { SetAndNotify(ref isSearchTrackOrArtistEnabled, value, "IsSearchTrackOrArtistEnabled"); }
		}

		public bool IsFilterToolbarVisible
		{
			get { return isFilterToolbarVisible; }
			set { SetAndNotify(ref isFilterToolbarVisible, value, "IsFilterToolbarVisible"); }
		}

		/// <summary>
		/// The toolbar rating is truncated, so 2.7 stars becomes 2.
		/// </summary>
		public int getMinimumStarRating()
		{
			return IsFilterToolbarVisible ? (int)Filter.SearchToolbarStarsRating 
				: ManagedConfig.CSearchMusicConfig.Instance.MinimumStarsRating;
		}

		public SearchResultFilter Filter { get; private set; }

		public bool IsCurrentSelectionRecordable
		{
			get { return isCurrentSelectionRecordable; }
			set { SetAndNotify(ref isCurrentSelectionRecordable, value, "IsCurrentSelectionRecordable", "ShowGenericRecordButton"); }
		}

		public string RecordButtonContent
		{
			get { return recordButtonContent; }
			set { SetAndNotify(ref recordButtonContent, value, "RecordButtonContent"); }
		}

		public int RecordButtonIconState
		{
			get { return recordButtonIconState; }
			set { SetAndNotify(ref recordButtonIconState, value, "RecordButtonIconState"); }
		}

		public RecordChoiceType RecordChoice
		{
			get 
			{
				// When search offers only links, this always returns AddLinkToMOP, whatever was
				// stored.
				if(TormeraInfo.Instance.SearchHasOnlyLinksButNoRecord)
					return RecordChoiceType.AddLinkToMOP;

				return recordChoice; 
			}
			set { 
				// The config is written only when SetAndNotify reports an actual change.
				if (SetAndNotify(ref recordChoice, value, "RecordChoice", "ShowGenericRecordButton"))
					ManagedConfig.CSearchMusicConfig.Instance.RecordChoice = (int)value; 
			}
		}

		public bool ShowGenericRecordButton
		{
			get { return RecordChoice == RecordChoiceType.None || IsCurrentSelectionRecordable == false; }
		}

		public void UpdateSearchBtnText_for_ChartsTab(IList<SearchMusicItemBase> allSelected)
		{
			// Only a single selection that is not a show-all row supplies its Artist as the button
			// text; anything else restores the default text.
			if(allSelected != null && 1 == allSelected.Count && !(allSelected[0] is ShowAllResultsOfGroupItem))
				SearchBtnText_for_Search_ChartsTab = allSelected[0].Artist;
			else
				SearchBtnText_for_Search_ChartsTab = DefaulSearchBtnText_for_Search_ChartsTab;
		}

		public bool MenuItemRecordNormallyVisible
		{
			get { return menuItemRecordNormallyVisible; }
			set { SetAndNotify(ref menuItemRecordNormallyVisible, value, "MenuItemRecordNormallyVisible"); }
		}

		public bool IsStopRecordingButtonVisible
		{
			get { return isStopRecordingButtonVisible; }
			set { SetAndNotify(ref isStopRecordingButtonVisible, value, "IsStopRecordingButtonVisible"); }
		}

		public bool MenuItemRecordVideoAsAudioVisible
		{
			get { return menuItemRecordVideoAsAudioVisible; }
			set { SetAndNotify(ref menuItemRecordVideoAsAudioVisible, value, "MenuItemRecordVideoAsAudioVisible"); }
		}

		public bool MenuItemPlayStopEnabled
		{
			get { return menuItemPlayStopEnabled; }
			set { SetAndNotify(ref menuItemPlayStopEnabled, value, "MenuItemPlayStopEnabled"); }
		}

		public object MenuItemPlayStopHeader
		{
			get { return menuItemPlayStopHeader; }
			set { SetAndNotify(ref menuItemPlayStopHeader, value, "MenuItemPlayStopHeader"); }
		}

		public bool MenuItemLinkToPlayerEnabled
		{
			get { return menuItemLinkToPlayerEnabled; }
			set { SetAndNotify(ref menuItemLinkToPlayerEnabled, value, "MenuItemLinkToPlayerEnabled"); }
		}

		public bool MenuItemLinkToPlayerVisible
		{
			get { return menuItemLinkToPlayerVisible; }
			set { SetAndNotify(ref menuItemLinkToPlayerVisible, value, "MenuItemLinkToPlayerVisible"); }
		}

		public string SearchLogId { get; private set; }
		private int globalSearchIdGenerator;

		/// <summary>
		/// Builds an id such as "[SRCH.3:text]" from an increasing counter and the trimmed proposal
		/// text. CurrentSearchProposal must not be null here.
		/// </summary>
		public void UpdateSearchLogId()
		{
			int counter = Interlocked.Increment(ref globalSearchIdGenerator);
			var text = CommonSW.CurrentSearchProposal.SearchProposal_DisplayText;
			if (string.IsNullOrEmpty(text))
				text = "SEARCH STRING IS UNKNOWN";

			lock (this)
			{
				SearchLogId = "[SRCH." + counter + ":" + text.Trim() + "]";
			}
		}

		/// <summary>
		/// Audio plugins are excluded for Video and Karaoke and allowed for every other media type.
		/// </summary>
		public override bool selectedMediaTypeAllowsAudioPlugins()
		{
           switch (SearchMediaType)
           {
               case MediaTypes.Video:
               case MediaTypes.Karaoke:
                   return false;
               default:
                   return true;
           }
		}
	}
}
