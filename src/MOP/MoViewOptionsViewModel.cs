/*
 * Holds the user's view preferences as bindable properties. It exposes one shared Instance, which
 * is built by the static constructor before first use. Several preferences are backed by a single
 * field and offered as mutually exclusive options: browser type, album sort order, artist display
 * type and the per-tab file view modes. Each such backing setter announces every option derived
 * from its field, so bound radio-style controls stay in step. Static validity checks list which
 * display types each tab accepts. MoUIStateViewModel reads these per tab.
 */
using ManagedInterfaces;

namespace MOP {
	public class MoViewOptionsViewModel : BindableObject {

		/// <summary>
		/// Created once by the static constructor. The type still has an implicit public
		/// constructor, so other instances can exist and are separate from this one.
		/// </summary>
		public static MoViewOptionsViewModel Instance { get; private set; }
		static MoViewOptionsViewModel() {
			Instance = new MoViewOptionsViewModel();
		}

		protected bool useArtistSimiliarityBrowser;
		public bool UseArtistSimiliarityBrowser {
			get { return useArtistSimiliarityBrowser; }
			// Announces both option properties along with the flag, because both are derived from
			// the same field.
			set { if (useArtistSimiliarityBrowser != value) {
					useArtistSimiliarityBrowser = value;
					Notify(nameof(UseArtistSimiliarityBrowser));
					Notify(nameof(UseArtistSimiliarityBrowserOption));
					Notify(nameof(UseColumnBrowserOption));
				}
			}
		}
		/// <summary>
		/// These two form a pair of radio options over one field. Assigning true selects that
		/// option, and assigning false is ignored, so unchecking one control cannot change the
		/// stored choice.
		/// </summary>
		public bool UseArtistSimiliarityBrowserOption {
			get { return useArtistSimiliarityBrowser; }
			set { if (value) UseArtistSimiliarityBrowser = true; }
		}
		public bool UseColumnBrowserOption {
			get { return !useArtistSimiliarityBrowser; }
			set { if (value) UseArtistSimiliarityBrowser = false; }
		}

		protected bool showGenresView;
		public bool ShowGenresView {
			get { return showGenresView; }
			set {
				SetAndNotify(ref showGenresView, value);
			}
		}
		protected bool showArtistsView = true;
		public bool ShowArtistsView {
			get { return showArtistsView; }
			set { SetAndNotify(ref showArtistsView, value); }
		}
		protected bool showAlbumsView;
		public bool ShowAlbumsView {
			get { return showAlbumsView; }
			set { SetAndNotify(ref showAlbumsView, value); }
		}

		protected bool groupViewsContent;
		public bool GroupViewsContent {
			get { return groupViewsContent; }
			set { SetAndNotify(ref groupViewsContent, value); }
		}
		protected bool horizontalLayout;
		public bool HorizontalLayout {
			get { return horizontalLayout; }
			set { SetAndNotify(ref horizontalLayout, value); }
		}

		protected bool selectAndCheckMode;
		public bool SelectAndCheckMode {
			get { return selectAndCheckMode; }
			set { SetAndNotify(ref selectAndCheckMode, value); }
		}
		/// <summary>
		/// Defaults to sorting by year. The year and name options below are two views of this one
		/// field.
		/// </summary>
		protected bool sortAlbumsByYear = true;
		public bool SortAlbumsByYear {
			get { return sortAlbumsByYear; }
			set {
				if (sortAlbumsByYear != value) {
					sortAlbumsByYear = value;
					Notify(nameof(SortAlbumsByYear));
					Notify(nameof(SortAlbumsByYearOption));
					Notify(nameof(SortAlbumsByNameOption));
				}
			}
		}
		/// <summary>
		/// Radio-style pair over sortAlbumsByYear: only a true assignment changes the order.
		/// </summary>
		public bool SortAlbumsByYearOption {
			get { return sortAlbumsByYear; }
			set { if (value) SortAlbumsByYear = true; }
		}
		public bool SortAlbumsByNameOption {
			get { return !sortAlbumsByYear; }
			set { if (value) SortAlbumsByYear = false; }
		}
		protected bool showAlbumsImages = true;
		public bool ShowAlbumsImages {
			get { return showAlbumsImages; }
			set { SetAndNotify(ref showAlbumsImages, value); }
		}

		/// <summary>
		/// Defaults to small images. The setter announces the three option flags and
		/// ShowArtistsImages, which are all computed from this field.
		/// </summary>
		protected ItemDisplayType artistsDisplayType = ItemDisplayType.SmallImages;
		public ItemDisplayType ArtistsDisplayType {
			get { return artistsDisplayType; }
			set {
				if (artistsDisplayType != value) {
					artistsDisplayType = value;
					Notify(nameof(ArtistsDisplayType));
					Notify(nameof(ShowArtistsImages));
					Notify(nameof(ShowArtistsLargeImages));
					Notify(nameof(ShowArtistsSmallImages));
					Notify(nameof(ShowArtistsTextOnly));
				}
			}
		}

		/// <summary>
		/// True for both image sizes. For example, LargeImages gives true, and TextOnly gives
		/// false.
		/// </summary>
		public bool ShowArtistsImages {
			get { return ShowArtistsLargeImages || ShowArtistsSmallImages; }
		}
		/// <summary>
		/// Each option is true when the display type matches it, and it switches the type only when
		/// assigned true. This keeps exactly one of the three options checked.
		/// </summary>
		public bool ShowArtistsLargeImages {
			get { return (artistsDisplayType == ItemDisplayType.LargeImages); }
			set { if (value) ArtistsDisplayType = ItemDisplayType.LargeImages; }
		}
		public bool ShowArtistsSmallImages {
			get { return (artistsDisplayType == ItemDisplayType.SmallImages); }
			set { if (value) ArtistsDisplayType = ItemDisplayType.SmallImages; }
		}
		public bool ShowArtistsTextOnly {
			get { return (artistsDisplayType == ItemDisplayType.TextOnly); }
			set { if (value) ArtistsDisplayType = ItemDisplayType.TextOnly; }
		}
		protected bool showGenresImages = true;
		public bool ShowGenresImages {
			get { return showGenresImages; }
			set { SetAndNotify(ref showGenresImages, value); }
		}

		/// <summary>
		/// Read and written only through MoUIStateViewModel when the Music tab is selected.
		/// </summary>
		protected bool fileViewsTwitterModeMusic;
		public bool FileViewsTwitterModeMusic {
			get { return fileViewsTwitterModeMusic; }
			set { SetAndNotify(ref fileViewsTwitterModeMusic, value); }
		}
		/// <summary>
		/// The Music tab defaults to RichList. The setter announces all four Music option flags,
		/// since a change moves the check from one of them to another.
		/// </summary>
		protected ViewDisplayType fileViewsModeMusic = ViewDisplayType.RichList;
		public ViewDisplayType FileViewsModeMusic {
			get { return fileViewsModeMusic; }
			set {
				if (fileViewsModeMusic != value) {
					fileViewsModeMusic = value;
					Notify(nameof(FileViewsModeMusic));
					Notify(nameof(ShowSimpleListViewMusic));
					Notify(nameof(ShowImageListViewMusic));
					Notify(nameof(ShowRichListViewMusic));
					Notify(nameof(ShowColumnTableViewMusic));
				}
			}
		}
		/// <summary>
		/// Music accepts only RichList and ColumnTable. MoUIStateViewModel.isValidFileViewsMode
		/// calls this when the Music tab is selected.
		/// </summary>
		public static bool isValidFileViewsModeMusic(ViewDisplayType mode) {
			return mode == ViewDisplayType.RichList || mode == ViewDisplayType.ColumnTable;
		}
		/// <summary>
		/// Radio-style options over fileViewsModeMusic: a true assignment selects that display
		/// type, and a false assignment is ignored.
		/// </summary>
		public bool ShowSimpleListViewMusic { get { return (fileViewsModeMusic == ViewDisplayType.SimpleList); } set { if (value) FileViewsModeMusic = ViewDisplayType.SimpleList; } }
		public bool ShowImageListViewMusic { get { return (fileViewsModeMusic == ViewDisplayType.ImageList); } set { if (value) FileViewsModeMusic = ViewDisplayType.ImageList; } }
		public bool ShowRichListViewMusic { get { return (fileViewsModeMusic == ViewDisplayType.RichList); } set { if (value) FileViewsModeMusic = ViewDisplayType.RichList; } }
		public bool ShowColumnTableViewMusic { get { return (fileViewsModeMusic == ViewDisplayType.ColumnTable); } set { if (value) FileViewsModeMusic = ViewDisplayType.ColumnTable; } }

		/// <summary>
		/// Movies and Entertainment defaults to ImageList, and no RichList option is offered for
		/// this tab.
		/// </summary>
		protected ViewDisplayType fileViewsModeMAE = ViewDisplayType.ImageList;
		public ViewDisplayType FileViewsModeMAE {
			get { return fileViewsModeMAE; }
			set {
				if (fileViewsModeMAE != value) {
					fileViewsModeMAE = value;
					Notify(nameof(FileViewsModeMAE));
					Notify(nameof(ShowSimpleListViewMAE));
					Notify(nameof(ShowImageListViewMAE));
					Notify(nameof(ShowColumnTableViewMAE));
				}
			}
		}
		/// <summary>
		/// Movies and Entertainment accepts SimpleList, ImageList and ColumnTable, but not
		/// RichList.
		/// </summary>
		public static bool isValidFileViewsModeMAE(ViewDisplayType mode) {
			return mode == ViewDisplayType.SimpleList || mode == ViewDisplayType.ImageList || mode == ViewDisplayType.ColumnTable;
		}

		public bool ShowSimpleListViewMAE { get { return (fileViewsModeMAE == ViewDisplayType.SimpleList); } set { if (value) FileViewsModeMAE = ViewDisplayType.SimpleList; } }
		public bool ShowImageListViewMAE { get { return (fileViewsModeMAE == ViewDisplayType.ImageList); } set { if (value) FileViewsModeMAE = ViewDisplayType.ImageList; } }
		public bool ShowColumnTableViewMAE { get { return (fileViewsModeMAE == ViewDisplayType.ColumnTable); } set { if (value) FileViewsModeMAE = ViewDisplayType.ColumnTable; } }

		/// <summary>
		/// No initializer, so Files starts at the enum's default value.
		/// </summary>
		protected ViewDisplayType fileViewsModeFiles;
		public ViewDisplayType FileViewsModeFiles {
			get { return fileViewsModeFiles; }
			set {
				if (fileViewsModeFiles != value) {
					fileViewsModeFiles = value;
					Notify(nameof(FileViewsModeFiles));
					Notify(nameof(ShowSimpleListViewFiles));
					Notify(nameof(ShowImageListViewFiles));
					Notify(nameof(ShowColumnTableViewFiles));
				}
			}
		}
		/// <summary>
		/// Files accepts SimpleList and ColumnTable.
		/// </summary>
		public static bool isValidFileViewsModeFiles(ViewDisplayType mode) {
			return mode == ViewDisplayType.SimpleList || mode == ViewDisplayType.ColumnTable;
		}
		/// <summary>
		/// Radio-style options over fileViewsModeFiles. Each one selects its display type only when
		/// assigned true.
		/// </summary>
		public bool ShowSimpleListViewFiles { get { return (fileViewsModeFiles == ViewDisplayType.SimpleList); } set { if (value) FileViewsModeFiles = ViewDisplayType.SimpleList; } }
		public bool ShowImageListViewFiles { get { return (fileViewsModeFiles == ViewDisplayType.ImageList); } set { if (value) FileViewsModeFiles = ViewDisplayType.ImageList; } }
		public bool ShowColumnTableViewFiles { get { return (fileViewsModeFiles == ViewDisplayType.ColumnTable); } set { if (value) FileViewsModeFiles = ViewDisplayType.ColumnTable; } }

	}
	
}
