/*
 * Represents a song entry in a grouped search result; the entry is itself a group holding
 * SearchResultData rows. The constructor trims the track's text, formats the track number and
 * composes a prefixed title. It also derives hit status from importance. The wished state lives on
 * this group and is pushed down to each contained result. The track's wish is created lazily from
 * its uid, artist and title.
 */
using BelsaTra;
using System;



using System.Web.Util;

using System.ComponentModel.Design;
using jData;
using log4net;
using jData.media;
using System.Windows;
using IxroVex;
using IxroVex.Utils;

namespace SearchMusic
{
	/// <summary>
	/// Ein 'Lied' innerhalb eines gruppierten Suchergebnisses
	/// </summary>
	public class SearchTrackData : SearchMusicGroupBase, Wishlist.IWishableItem
	{
		/// <summary>
		/// Tracks with importance of at least 0.75 count as hits.
		/// </summary>
		private const double MIN_IMPORTANCE_FOR_IS_HIT = 0.75;

		public SearchTrackData(Track track, string artistFromProposal, bool showTrackNumber, bool showArtist, bool canBeDisplayedOnTwoLines)
			: base(track, true, canBeDisplayedOnTwoLines)
		{
			// The artist falls back to the proposal's artist when the track has none.
			Artist = string.IsNullOrEmpty(track.artist) ? artistFromProposal : track.artist.Trim();
			Title = string.IsNullOrEmpty(track.title) ? string.Empty : track.title.Trim();
			Album = string.IsNullOrEmpty(track.album) ? string.Empty : track.album.Trim();
			DurationInSeconds = track.duration;
			Year = track.year;

			setAlbumCover(track.coverURL);
			int parsedTrackNumber;
			// Unparsable numbers become -1. Only positive numbers are formatted, as two digits:
			// "7" becomes "07". Otherwise TrackNumber is not set and the number stays hidden.
			if (!int.TryParse(track.trackNr, out parsedTrackNumber))
				parsedTrackNumber = -1;

			if (parsedTrackNumber > 0)
			{
				TrackNumber = string.Format("{0:00}", parsedTrackNumber);
				IsTrackNumberVisible = showTrackNumber;
			}

			var prefixTrackNr = string.Empty;
			if (showTrackNumber && parsedTrackNumber > 0)
				prefixTrackNr = TrackNumber + " ";

			var prefixArtist = string.Empty;
			if (showArtist && !string.IsNullOrEmpty(Artist))
				prefixArtist = Artist + " - ";

			// Track 7, artist "A" and title "B" with both flags on give "07 A - B"; with both off,
			// just "B".
			TitlePrefixedWithSequenceNumber = (prefixTrackNr + prefixArtist + Title).Trim();

			// Importance is scaled by 1000 and truncated, so 0.8765 gives a HitRank of 876.
			HitRank = (int)(track.importance * 1000);
			IsHit = track.importance >= MIN_IMPORTANCE_FOR_IS_HIT;
			trackUid = track.trackUID;
			WasExpanded = track.wasExpanded;
		}

		/// <summary>
		/// The current AlbumCover which is bound to the UI
		/// </summary>
		public CachedImage AlbumCover { get; set; }

		public int DurationInSeconds { get; private set; }

		public bool IsTrackNumberVisible { get; private set; }

		public string TitlePrefixedWithSequenceNumber { get; private set; }

		public bool IsHit { get; private set; }
		public int HitRank { get; private set; }

		public override string ToString()
		{
			return "SearchTrack[" + TrackNumber + ". " + Artist + " - " + Title + "]";
		}

		bool Wishlist.IWishableItem.isWished()
		{
			return IsWished;
		}

		void Wishlist.IWishableItem.setWished(bool wished)
		{
			IsWished = wished;
		}

		Wishlist.BaseWish Wishlist.IWishableItem.getWishItem()
		{
			if (trackWish == null)
				trackWish = new Wishlist.TrackWish(trackUid, Artist, Title);
			return trackWish;
		}

		public override bool displayOnTwoLines()
		{
			// Unlike the result rows, the expansion state is not considered here.
			return CanBeDisplayedOnTwoLines && GlobalInformation.Instance.IsShowCoverPicture;
		}

		private Wishlist.TrackWish trackWish;
        private string trackUid = string.Empty;

		public override bool IsWished
		{
			get { return isWished; }
			set
			{
				// SetAndNotify reports a change only when the value differs, so the children are
				// updated only on a real change.
				if (SetAndNotify(ref isWished, value, "IsWished"))
				{
					foreach (SearchResultData item in this.SearchResults)
						item.IsWished = value;
				}
			}
		}

		public string Display
		{
			get
			{
				// The "Artist - Title" form needs a non-empty artist; otherwise only the title is
				// shown.
				if (CanBeDisplayedOnTwoLines && !string.IsNullOrEmpty(Artist))
					return (Artist + " - " + Title).Trim();
				else
					return Title;
			}
		}

        private void setAlbumCover(string url)
        {
			// An empty URL leaves AlbumCover unset.
			if (!string.IsNullOrEmpty(url))
				AlbumCover = new CachedImage(url, false);
        }
    }
}
