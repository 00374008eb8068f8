/*
 * Keeps the main window's UI state as bindable properties. Most of it is derived from the selected
 * MoTab, two device-visibility flags and the ViewOptions object. Many properties are computed
 * rather than stored, so a change to one input must be followed by notifications for every value
 * derived from it. Setters here raise those notifications themselves, and the update/notify
 * methods let outside code re-announce derived values after changing ViewOptions or other inputs.
 * Filters and ViewOptions are assigned from outside. They must be set before a tab change or any
 * getter that reads ViewOptions, or a NullReferenceException follows.
 */
using System.Linq;

namespace MOP {
	public class MoUIStateViewModel : ManagedInterfaces.BindableObject {
		protected bool isFirstDeviceVisible = true;
		protected bool isSecondDeviceVisible;
		protected bool isDevicesTabVisible;
		bool isOwnVisualArtistBrowserVisible;

		public MoFiltersViewModel Filters { get; set; }
		public MoViewOptionsViewModel ViewOptions { get; set; }
		/// <summary>
		/// Stores both device flags together and only raises notifications when at least one of
		/// them differs. The five derived visibility properties are announced as a group because
		/// any change can flip several at once. For example, going from (true, true) to (true,
		/// false) turns IsVisibleBothDevices off and IsVisibleFirstDeviceOnly on.
		/// </summary>
		public void setVisibleDevices(bool isFirstDeviceVisible, bool isSecondDeviceVisible) {
			if (this.isFirstDeviceVisible != isFirstDeviceVisible || this.isSecondDeviceVisible != isSecondDeviceVisible) {
				this.isFirstDeviceVisible = isFirstDeviceVisible;
				this.isSecondDeviceVisible = isSecondDeviceVisible;
				Notify(nameof(IsVisibleFirstDevice));
				Notify(nameof(IsVisibleSecondDevice));
				Notify(nameof(IsVisibleFirstDeviceOnly));
				Notify(nameof(IsVisibleSecondDeviceOnly));
				Notify(nameof(IsVisibleBothDevices));
			}
		}
		public bool IsVisibleFirstDevice { get { return isFirstDeviceVisible; } }
		public bool IsVisibleSecondDevice { get { return isSecondDeviceVisible; } }

		/// <summary>
		/// These three setters act like radio options: assigning true selects that combination
		/// through setVisibleDevices, and assigning false is ignored. So deselecting one option
		/// never clears the state, and (false, false) can only be reached by calling
		/// setVisibleDevices directly.
		/// </summary>
		public bool IsVisibleFirstDeviceOnly {
			get { return isFirstDeviceVisible && !isSecondDeviceVisible; }
			set { if (value) setVisibleDevices(true, false); }
		}
		public bool IsVisibleSecondDeviceOnly {
			get { return !isFirstDeviceVisible && isSecondDeviceVisible; }
			set { if (value) setVisibleDevices(false, true); }
		}
		public bool IsVisibleBothDevices {
			get { return isFirstDeviceVisible && isSecondDeviceVisible; }
			set { if (value) setVisibleDevices(true, true); }
		}
		public bool IsDevicesTabVisible {
			get { return isDevicesTabVisible; }
			set {
				SetAndNotify(ref isDevicesTabVisible, value, nameof(IsDevicesTabVisible));
			}
		}
		/// <summary>
		/// Depends on MoTab alone, which is why onTabChanged re-announces it.
		/// </summary>
		public bool IsVisibleBothDevicesTab { get { return !IsFilesTab; } }

		/// <summary>
		/// Besides its own name, this raises notifications for HorizontalLayout, whose Music-tab
		/// value reads this flag, and for ViewsVisibility.
		/// </summary>
		public bool IsOwnVisualArtistBrowserVisible {
			get { return isOwnVisualArtistBrowserVisible; }
			set {
				SetAndNotify(ref isOwnVisualArtistBrowserVisible, value, nameof(IsOwnVisualArtistBrowserVisible), nameof(HorizontalLayout), nameof(ViewsVisibility));
			}
		}




		protected MoTab moTab = MoTab.TabMusic;

		/// <summary>
		/// Always true. Its notification is raised through updateViewsVisibility so that bindings
		/// on it re-evaluate after tab or list visibility changes.
		/// </summary>
		public bool ViewsVisibility { get { return true; } }
		//update needed after change of MoTab or dynamic visibility of RichLists
		public void updateViewsVisibility() {
			Notify(nameof(ViewsVisibility));
		}
		//called from MoTabs.OnSelectionChange
		public void onTabChanged() {
			// Re-announces every property computed from MoTab, then the dependent layout and
			// duplicates-mode values. Filters.onTabChanged runs last, and Filters must not be null
			// at that point.
			Notify(nameof(IsLogicalTab));
			Notify(nameof(IsMAETab));
			Notify(nameof(IsFilesTab));

			Notify(nameof(IsVisibleBothDevicesTab));

			updateViewsVisibility();
			updateHorizontalLayout();
			updateCleaningDuplicatesMode();

			Filters.onTabChanged();

		}

		public MoTab MoTab {
			get { return moTab; }
			set {
				// onTabChanged runs only when SetAndNotify reports that the tab actually changed,
				// so assigning the current tab again raises no extra notifications.
				if (SetAndNotify(ref moTab, value, nameof(MoTab)))
					onTabChanged();
			}
		}
		public bool IsMAETab { get { return MoTab == MoTab.TabMoviesAndEntertainment; } }
		public bool IsLogicalTab { get { return MoTab == MoTab.TabMusic; } }
		public bool IsFilesTab { get { return MoTab == MoTab.TabFiles; } }

		/// <summary>
		/// Genre, artist and album views appear only on the Music tab. Genre views and genre images
		/// are also hidden while duplicates cleaning mode is on. ShowAlbumsImages is the one value
		/// passed through with no tab check.
		/// </summary>
		public bool ShowGenresView { get { return ViewOptions.ShowGenresView && !IsCleaningDuplicatesMode && IsLogicalTab; } }
		public bool ShowArtistsView { get { return ViewOptions.ShowArtistsView && IsLogicalTab; } }
		public bool ShowAlbumsView { get { return ViewOptions.ShowAlbumsView && IsLogicalTab; } }
		public bool ShowAlbumsImages { get { return ViewOptions.ShowAlbumsImages; } }

		public bool ShowArtistsImages { get { return ViewOptions.ShowArtistsImages && IsLogicalTab; } }
		public bool ShowGenresImages { get { return ViewOptions.ShowGenresImages && !IsCleaningDuplicatesMode && IsLogicalTab; } }


		/// <summary>
		/// Music follows the user's option unless the own visual artist browser is shown. For
		/// example, with ViewOptions.HorizontalLayout true and that browser visible, the result is
		/// false. Movies and Entertainment is always horizontal, and Files and unknown tabs are
		/// never horizontal.
		/// </summary>
		public bool HorizontalLayout {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return ViewOptions.HorizontalLayout && !IsOwnVisualArtistBrowserVisible;
					case MoTab.TabMoviesAndEntertainment:return true;
					case MoTab.TabFiles:				return false;//no alternative
					default:
						return false;
				}
			}
		}
		/// <summary>
		/// Uses the same per-tab rules as HorizontalLayout, minus the user option: Music allows the
		/// switch only while the own visual artist browser is hidden.
		/// </summary>
		public bool CanSetHorizontalLayout {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return !IsOwnVisualArtistBrowserVisible;
					case MoTab.TabMoviesAndEntertainment:return true;
					case MoTab.TabFiles:				return false;
					default:
						return false;
				}
			}
		}

		public void updateHorizontalLayout() {
			Notify(nameof(HorizontalLayout));
		}



		protected bool showTwoFileLists = true;

		protected bool showOwnFileList = true;
		/// <summary>
		/// Computed from the two stored list flags. The setters below announce it when either flag
		/// changes, and they also refresh ViewsVisibility.
		/// </summary>
		public bool ShowTwoFileLists => ShowOwnFileList && ShowForeignFileList;
		public void notifyShowTwoFileLists() {
			Notify(nameof(ShowTwoFileLists));
			updateViewsVisibility();
		}

		public bool ShowOwnFileList {
			get { return showOwnFileList; }
			set { if (SetAndNotify(ref showOwnFileList, value))	notifyShowTwoFileLists(); }
		}
		protected bool showForeignFileList = true;
		public bool ShowForeignFileList {
			get { return showForeignFileList; }
			set { if (SetAndNotify(ref showForeignFileList, value)) notifyShowTwoFileLists(); }
		}

		/// <summary>
		/// Reports whether the current tab's file view mode is one of the listed list types for
		/// that tab. Each tab checks its own ViewOptions flags, and unknown tabs give false.
		/// </summary>
		public bool IsTwoFileViewsMode {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return ViewOptions.ShowSimpleListViewMusic || ViewOptions.ShowImageListViewMusic || ViewOptions.ShowRichListViewMusic;
					case MoTab.TabMoviesAndEntertainment:return ViewOptions.ShowSimpleListViewMAE || ViewOptions.ShowImageListViewMAE;
					case MoTab.TabFiles:				return ViewOptions.ShowSimpleListViewFiles || ViewOptions.ShowImageListViewFiles;
					default:							return false;
				}
			}
		}
		/// <summary>
		/// Passes to the per-tab static validity checks in MoViewOptionsViewModel, so each tab
		/// accepts a different set of display types.
		/// </summary>
		public bool isValidFileViewsMode(ViewDisplayType displayType) {
			switch (MoTab) {
				case MoTab.TabMusic: return MoViewOptionsViewModel.isValidFileViewsModeMusic(displayType);
				case MoTab.TabMoviesAndEntertainment:return MoViewOptionsViewModel.isValidFileViewsModeMAE(displayType);
				case MoTab.TabFiles:				return MoViewOptionsViewModel.isValidFileViewsModeFiles(displayType);
				default:							return false;
			}
		}
		/// <summary>
		/// Only the Music tab has a twitter mode; every other tab reports false.
		/// </summary>
		public bool isValidFileViewsTwitterMode() {
			switch (MoTab) {
				case MoTab.TabMusic: return true;
				case MoTab.TabMoviesAndEntertainment: return false;
				case MoTab.TabFiles: return false;
				default: return false;
			}
		}
		/// <summary>
		/// Stores the view mode separately for each tab in ViewOptions, so switching tabs restores
		/// that tab's last mode. An unknown tab reads as SimpleList. Assigning a value on an
		/// unknown tab is silently dropped.
		/// </summary>
		public ViewDisplayType FileViewsMode {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return ViewOptions.FileViewsModeMusic;
					case MoTab.TabMoviesAndEntertainment:return ViewOptions.FileViewsModeMAE;
					case MoTab.TabFiles:				return ViewOptions.FileViewsModeFiles;
					default:							return ViewDisplayType.SimpleList;
				}
			}
			// Raises no notifications of its own for the IsFile*Tab flags. Callers must call
			// updateFileViewsMode after changing the mode.
			set {
				switch (MoTab) {
					case MoTab.TabMusic:				ViewOptions.FileViewsModeMusic		= value; break;
					case MoTab.TabMoviesAndEntertainment:ViewOptions.FileViewsModeMAE		= value; break;
					case MoTab.TabFiles:ViewOptions.FileViewsModeFiles						= value; break;
				}
			}
		}

		/// <summary>
		/// Twitter mode is stored only for Music. Reads on other tabs give false, and writes on
		/// other tabs are ignored.
		/// </summary>
		public bool FileViewsTwitterMode {
			get {
				switch (MoTab) {
					case MoTab.TabMusic: return ViewOptions.FileViewsTwitterModeMusic;
					case MoTab.TabMoviesAndEntertainment: return false;
					case MoTab.TabFiles: return false;
					default: return false;
				}
			}
			set {
				switch (MoTab) {
					case MoTab.TabMusic: ViewOptions.FileViewsTwitterModeMusic = value; break;
					case MoTab.TabMoviesAndEntertainment: break;
					case MoTab.TabFiles: break; 
				}
			}
		}

		/// <summary>
		/// Twitter mode takes precedence over the display type. For example, on the Music tab with
		/// twitter mode on and RichList selected, IsFileRichListTab is false and only IsTwitterTab
		/// is true, so at most one of these five flags is true at a time.
		/// </summary>
		public bool IsFileSimpleListTab		{ get { return !FileViewsTwitterMode && FileViewsMode == ViewDisplayType.SimpleList; } }
		public bool IsFileImageListTab		{ get { return !FileViewsTwitterMode && FileViewsMode == ViewDisplayType.ImageList; } }
		public bool IsFileRichListTab		{ get { return !FileViewsTwitterMode && FileViewsMode == ViewDisplayType.RichList; } }
		public bool IsFileColumnTableTab	{ get { return !FileViewsTwitterMode && FileViewsMode == ViewDisplayType.ColumnTable; } }
		public bool IsTwitterTab			{ get { return FileViewsTwitterMode; } }

		/// <summary>
		/// Re-announces the five tab-selection flags, which are computed from FileViewsMode and
		/// FileViewsTwitterMode and have no setters of their own.
		/// </summary>
		public void updateFileViewsMode() {
			Notify(nameof(IsFileSimpleListTab));
			Notify(nameof(IsFileImageListTab));
			Notify(nameof(IsFileRichListTab));
			Notify(nameof(IsFileColumnTableTab));
			Notify(nameof(IsTwitterTab));
		}

		public enum DeviceModeType {
			OneDevice,
			ExportOnlyDevice,
			TwoDevices
		}
		protected DeviceModeType deviceMode;
		public DeviceModeType DeviceMode {
			get { return deviceMode; }
			set {
				// The three mode flags are announced on every assignment, even when SetAndNotify
				// finds no change.
				SetAndNotify(ref deviceMode, value);
				Notify(nameof(IsOneDeviceMode));
				Notify(nameof(IsExportOnlyDeviceMode));
				Notify(nameof(IsTwoDevicesMode));
			}
		}
		public bool IsOneDeviceMode { get { return DeviceMode == DeviceModeType.OneDevice; } }
		public bool IsExportOnlyDeviceMode { get { return DeviceMode == DeviceModeType.ExportOnlyDevice; } }
		public bool IsTwoDevicesMode { get { return DeviceMode == DeviceModeType.TwoDevices; } }



		//Anywhere
		protected bool isAnywhereFeatureEnabled = true;

		public bool IsAnywhereFeatureEnabled {
			get { return isAnywhereFeatureEnabled; }
			set { SetAndNotify(ref isAnywhereFeatureEnabled, value); }
		}

		protected EAnywhereStatus anywhereStatus;
		public EAnywhereStatus AnywhereStatus {
			get { return anywhereStatus; }
			set { SetAndNotify(ref anywhereStatus, value); }
		}
		protected string anywhereLedTooltip;
		public string AnywhereLedTooltip {
			get { return anywhereLedTooltip; }
			set { SetAndNotify(ref anywhereLedTooltip, value); }
		}
		
		protected bool isDeleteEnabled;
		public bool IsDeleteEnabled {
			get { return isDeleteEnabled; }
			set { SetAndNotify(ref isDeleteEnabled, value); }
		}
		protected bool isEditToolsEnabled;
		public bool IsEditToolsEnabled {
			get { return isEditToolsEnabled; }
			set { SetAndNotify(ref isEditToolsEnabled, value); }
		}
		protected bool isMOVABEnabled;
		public bool IsMOVABEnabled {
			get { return isMOVABEnabled; }
			set { SetAndNotify(ref isMOVABEnabled, value); }
		}
		protected bool showFilterBar;
		public bool ShowFilterBar {
			get { return showFilterBar; }
			set { SetAndNotify(ref showFilterBar, value); }
		}
		protected bool isViewFilterActive;
		public bool IsViewFilterActive {
			get { return isViewFilterActive; }
			set { SetAndNotify(ref isViewFilterActive, value); }
		}
		protected bool isFilterEyeActive;
		public bool IsFilterEyeActive {
			get { return isFilterEyeActive; }
			set { SetAndNotify(ref isFilterEyeActive, value); }
		}

		bool canShowSearchResults = true;
		public bool CanShowSearchResults {
			get { return canShowSearchResults; }
			set { SetAndNotify(ref canShowSearchResults, value); }
		}

		/// <summary>
		/// Only the Music tab supports combining duplicates.
		/// </summary>
		public bool CanCombineDuplicates {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return true;
					case MoTab.TabMoviesAndEntertainment:return false;
					case MoTab.TabFiles:				return false;
					default: return false;
				}
			}
		}
		protected bool isCleaningDuplicatesModeMusicTab;
		protected bool isCleaningDuplicatesModeFilesTab;
		/// <summary>
		/// Cleaning mode is kept separately for the Music and Files tabs. Movies and Entertainment
		/// always reads false.
		/// </summary>
		public bool IsCleaningDuplicatesMode {
			get {
				switch (MoTab) {
					case MoTab.TabMusic:				return isCleaningDuplicatesModeMusicTab;
					case MoTab.TabMoviesAndEntertainment:return false;
					case MoTab.TabFiles:				return isCleaningDuplicatesModeFilesTab;
					default: return false;
				}
			}
			// On the Movies and Entertainment tab or an unknown tab, the value is discarded, but
			// the notifications below are still raised.
			set {
				switch (MoTab) {
					case MoTab.TabMusic:				isCleaningDuplicatesModeMusicTab = value; break;
					case MoTab.TabFiles:				isCleaningDuplicatesModeFilesTab = value; break;
				}
				// Raised after storing the value because ShowGenresView, ShowGenresImages and the
				// views all read IsCleaningDuplicatesMode.
				updateCleaningDuplicatesMode();
				updateViewsVisibility();
			}
		}
		public void updateCleaningDuplicatesMode() {
			Notify(nameof(IsCleaningDuplicatesMode));
		}

		protected bool isAppendToPlaylistEnabled;
		public bool IsAppendToPlaylistEnabled {
			get { return isAppendToPlaylistEnabled; }
			set { SetAndNotify(ref isAppendToPlaylistEnabled, value); }
		}
		protected string appendToPlaylistTooltip;
		public string AppendToPlaylistTooltip {
			get { return appendToPlaylistTooltip; }
			set { SetAndNotify(ref appendToPlaylistTooltip, value); }
		}
	}
}
