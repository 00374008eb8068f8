/*
 * Represents one playable search result row, built either from a plugin's track search result or
 * from a local library track. Each row belongs to a parent group and takes its cover and "more
 * available" state from that group. Layout flags such as the more/less buttons, track number and
 * indentation raise change notifications. IsRaitingImageVisible is re-notified whenever an input
 * it reads changes. Wishlist calls go to the parent group when that group is wishable as a track;
 * otherwise the row keeps its own flag and a placeholder wish.
 */
using System;
using IxroVex;
using IxroVex.Utils;
using jData.media;
using BelsaTra;
using SearchMusic;
using jData;
using SolneTor;
using Track = jData.media.Track;
using log4net;

namespace SearchMusic
{
	public class SearchResultData : SearchMusicItemBase, Wishlist.IWishableItem
	{
		private bool isBestOnlyResult;
		public bool IsMixedItem = false;
		private bool showMoreBtnOnSameListItem = false;
		private bool isTrackNumberVisible;
		private Wishlist.TrackWish trackWish;

		public SearchResultData(TrackSearchResult searchResult, SearchMusicGroupBase parentGroup, 
			SearchPluginInfo pluginInfo, bool canBeDisplayedOnTwoLines = false, bool isBestOnly = false)
			: base(searchResult, canBeDisplayedOnTwoLines)
		{
			ParentGroup = parentGroup;
			TormeraItem = new ManagedSolneTortate();

			// Artist, album and year come from the parent group, not from the result; only the
			// title is read from the result, and it is trimmed.
			Artist = string.IsNullOrEmpty(parentGroup.Artist) ? string.Empty : parentGroup.Artist;
			Title = string.IsNullOrEmpty(searchResult.title) ? string.Empty : searchResult.title.Trim();
			Album = string.IsNullOrEmpty(parentGroup.Album) ? string.Empty : parentGroup.Album;
			Year = parentGroup.Year;

			// A result counts as video when av equals "video", ignoring case. A missing duration
			// becomes 0.
			IsVideo = string.Equals(searchResult.av, "video", StringComparison.OrdinalIgnoreCase);
			DurationInSeconds = (searchResult.duration.HasValue) ? searchResult.duration.Value : 0;

			// The cover is taken from the parent group's list item only when that item is a Track.
			// Otherwise the URL is empty and no AlbumCover is created.
			setCoverUrl(getCoverUrlFromParent());

			// Both scales are mapped to 0..1, and starRating wins when present. A rating of 80
			// gives 0.8, but a starRating of 3 overrides it with 0.6. The clamp turns 150/100 into
			// 1 and negative values into 0.
			Rating = searchResult.rating.GetValueOrDefault(0) / 100.0; //(0 <= x <= 1)
			if (searchResult.starRating.HasValue)
				Rating = searchResult.starRating.Value / 5.0; // (0 <= x <= 1)
			if (Rating < 0) Rating = 0; else if (Rating > 1) Rating = 1;

			// Without plugin info, the plugin name, source page, favicon and source URL are not
			// set, and quality choosing is off.
			if (null != pluginInfo)
			{
				Plugin = pluginInfo.Name;
				if (null != searchResult.resolvingInformation)
					UrlOfSourcePage = searchResult.resolvingInformation.urlOfSourcePage;

				sourceURL = pluginInfo.Name;
				FavIcon = pluginInfo.ImagePath;
				PluginSupportsQualityChoosing = pluginInfo.HasFunctionality_DownloadEx;
			}
			else
				PluginSupportsQualityChoosing = false;

			IsMusicCollectionSearchResult = false;
			Path = string.Empty;

			IsExtraInfoLoading = false;
			HasExtraInfoLoaded = false;
			IsPlayable = true;
			HasMoreAvailable = parentGroup.HasMoreAvailable;
			ShowMoreBtnOnSameListItem = false;

			// The value goes through the setter, so both notifications fire during construction.
			IsBestOnlyResult = isBestOnly;
			CanHaveWishIcon = false;
		}

		public bool IsBestOnlyResult
		{
			get { return isBestOnlyResult; }
			// IsRaitingImageVisible is raised too, because its getter reads this flag.
			set { SetAndNotify(ref isBestOnlyResult, value, "IsBestOnlyResult", "IsRaitingImageVisible"); }
		}

		/// <summary>
		/// Erzeugt aus einem Ergebnis des SQLiteJDataProvider ein SearchMusic.SearchResultData Objekt (für das MO+)
		/// </summary>
		public SearchResultData(LocalTrack localTrack, SearchMusicGroupBase parentGroup, bool canBeDisplayedOnTwoLines)
			: base(localTrack, canBeDisplayedOnTwoLines)
		{
			ParentGroup = parentGroup;
			TormeraItem = new ManagedSolneTortate();

			// Unlike the search-result constructor, the artist comes from the track itself and
			// falls back to the group only when empty. Album and year are not set here, and the
			// rating is fixed at 0.
			Artist = string.IsNullOrEmpty(localTrack.artist) ? parentGroup.Artist : localTrack.artist;
			Title = string.IsNullOrEmpty(localTrack.title) ? string.Empty : localTrack.title.Trim();
			IsVideo = localTrack.IsVideo;
			DurationInSeconds = localTrack.duration;

			setCoverUrl(getCoverUrlFromParent());
			Rating = 0;
			Plugin = string.Empty;
			sourceURL = string.Empty;
			FavIcon = string.Empty;

			// Collection results always report the rating image as hidden.
			IsMusicCollectionSearchResult = true;
			IsReviewed = localTrack.reviewed;
			Path = localTrack.path;

			IsExtraInfoLoading = false;
			HasExtraInfoLoaded = false;
			IsPlayable = true;
			HasMoreAvailable = parentGroup.HasMoreAvailable;
			ShowMoreBtnOnSameListItem = false;
			CanHaveWishIcon = false;
		}

		/// <summary>
		/// The current AlbumCover which is bound to the UI
		/// </summary>
		public IxroVex.Utils.CachedImage AlbumCover { get; set; }

		public bool ShowMoreBtnOnSameListItem
		{
			get { return showMoreBtnOnSameListItem; }
			set { 
				// The early return avoids redundant notifications, and the rating-image visibility
				// is re-raised so bindings re-evaluate it.
				if (value == showMoreBtnOnSameListItem) return;
				showMoreBtnOnSameListItem = value;
				Notify("ShowMoreBtnOnSameListItem");
				Notify("IsRaitingImageVisible");
			}
		}

		public bool CanHaveWishIcon { get; set; }

		/// <summary>
		/// True when the result stands for a hit track (set from its track group).
		/// </summary>
		public bool IsHit { get; set; }

		public SearchMusicGroupBase ParentGroup { get; private set; }

		public bool IsMusicCollectionSearchResult { get; private set; }

		public bool IsReviewed { get; private set; }

		public string Path { get; private set; }

		public double Rating { get; private set; }

		public string Plugin { get; set; }

		public string UrlOfSourcePage { get; set; }

		public string FavIcon { get; set; }

		public bool PluginSupportsQualityChoosing { get; private set; }
		public int DurationInSeconds { get; private set; }
        public string CoverURL { get; private set; }
		public ManagedSolneTortate TormeraItem { get; private set; }

		public string Display
		{
			get
			{
				// Artist "A" and title "B" give "A - B" in two-line mode; otherwise only the title
				// is shown.
				if (CanBeDisplayedOnTwoLines)
					return (Artist + " - " + Title).Trim();
				else
					return Title;
			}
		}

		public bool IsTrackNumberVisible
		{
			get { return isTrackNumberVisible; }
			set
			{
				if (value == isTrackNumberVisible) return;
				isTrackNumberVisible = value;
				Notify("IsTrackNumberVisible");
			}
		}

		public bool IsExtraInfoLoading { get; set; }
		public bool HasExtraInfoLoaded { get; set; }

		public override string ToString()
		{
			return "SearchResult[" + Artist + " - " + Title + "]";
		}

		bool Wishlist.IWishableItem.isWished()
		{
			// A group that is wishable as a track owns the wished state, so every row in that
			// group shares it. SearchTrackData's IsWished setter also copies the value down to
			// each of its results.
			if (ParentGroup.IsWishableAsTrack)
				return ParentGroup.IsWished;
			else
				return IsWished; 
		}

		void Wishlist.IWishableItem.setWished(bool wished)
		{
			if (ParentGroup.IsWishableAsTrack)
				ParentGroup.IsWished = wished;
			else
				IsWished = wished; 
		}

		Wishlist.BaseWish Wishlist.IWishableItem.getWishItem()
		{
			// The group's wish is used only when the group implements the wishlist interface and
			// is wishable as a track. Otherwise a TrackWish with the fixed placeholder uid and
			// this row's artist and title is created once and reused, keeping the values it had at
			// creation.
			if (null != (ParentGroup as Wishlist.IWishableItem) && ParentGroup.IsWishableAsTrack)
				return (ParentGroup as Wishlist.IWishableItem).getWishItem();
			else
			{
				if (trackWish == null)
					trackWish = new Wishlist.TrackWish("UNDEFINED_WISH_UID", Artist, Title);
				return trackWish;
			}
		}

		/// <summary>
		/// Two lines are used only when allowed, the group is not expanded, and the global setting
		/// shows cover pictures.
		/// </summary>
		public override bool displayOnTwoLines()
		{
			return CanBeDisplayedOnTwoLines 
				&& !ParentGroup.WasExpanded
				&& GlobalInformation.Instance.IsShowCoverPicture;
		}

		private bool  _isIndentedToLeft;

		public bool IsIndentedToLeft
		{
			get { return _isIndentedToLeft; }
			set { if (value != _isIndentedToLeft) { _isIndentedToLeft = value; Notify("IsIndentedToLeft"); } }
		}

		/// <summary>
		/// Expansion is mirrored into the group's show-less flag, which IsRaitingImageVisible
		/// reads, hence the notification.
		/// </summary>
		public void ParentGroup_WasExtendedChanged(bool wasExpanded)
		{
			ParentGroup.WasExpanded = wasExpanded;
			ParentGroup.ShowLessBtnOnSameListItem = wasExpanded;
			Notify("IsRaitingImageVisible");
		}

		public bool IsRaitingImageVisible
		{
			get
			{
				// Order matters. Collection results never show the rating. An expanded group
				// showing its less button shows it even for best-only rows. Otherwise best-only
				// rows hide it, and all others show it. For example, a best-only row in an
				// expanded group returns true.
				if (IsMusicCollectionSearchResult)
					return false;
				else if (ParentGroup != null && ParentGroup.ShowLessBtnOnSameListItem)
					return true;
				else if (IsBestOnlyResult)
					return false;
				else
					return true;    //(shows the rating now!
			}
		}

		public bool IsTypeIconVisible { get => IsVideo; }

		private string getCoverUrlFromParent()
		{
			// Returns empty when there is no group, no list item, or the item is not a jData.media
			// Track.
			if (null == ParentGroup ||
				null == ParentGroup.ListItemData ||
				null == (ParentGroup.ListItemData as Track)) 
				return string.Empty;

			return (ParentGroup.ListItemData as Track).coverURL;
		}

		public void setCoverUrl(string url)
		{
			// The URL is stored even when empty, but AlbumCover is replaced only for a non-empty
			// URL, so an empty one keeps any earlier image.
			CoverURL = url;

			if (!string.IsNullOrEmpty(url))
				AlbumCover = new CachedImage(url, false);
		}
	}
}
