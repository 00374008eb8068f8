/*
 * Models the proposals offered for artist and track searches. An abstract base holds the proposal
 * type, display text and artist and track identifiers and names. It counts two proposals as equal
 * when their types match and the subclass's own data check agrees. A wishable layer adds a wished
 * flag and a lazily created wish item for the wishlist interface. The artist, artist-track and
 * track kinds each fill the base fields from several data shapes, and each decides which uid
 * drives equality and what wish and concept it produces.
 */
using System;
using jData.media;
using jData;
using IxroVex;
using Dialog_API;
using NewArtistBrowser;

namespace BelsaTra.ArtistBrowser
{
	public abstract class SearchProposalItem : IEquatable<SearchProposalItem>
	{
		/// <summary>
		/// Every string starts empty rather than null, so subclasses that fill only some fields
		/// still compare and display without null checks. TrackProposal, for example, never sets
		/// the artist fields.
		/// </summary>
		public SearchProposalItem(ProposalType type)
		{
			SearchProposalType = type;
			SearchProposal_DisplayText = string.Empty;
			ArtistUid = string.Empty;
			TrackUid = string.Empty;
			ArtistName = string.Empty;
			TrackTitle = string.Empty;
			UseLeftIndentation = true;
		}

		public ProposalType SearchProposalType { get; private set; }
		/// <summary>
		/// Virtual so that ArtistProposal can derive the text from ArtistName instead of storing it
		/// separately.
		/// </summary>
		public virtual string SearchProposal_DisplayText { get; protected set; }
		public bool UseLeftIndentation { get; protected set; }

		public override string ToString()
		{
			return string.Format("SearchProposalItem[Type={0}, Text={1}]", SearchProposalType, SearchProposal_DisplayText);
		}

		public string ArtistUid { get; protected set; }
		public string TrackUid { get; protected set; }
		public string ArtistName { get; protected set; }
		public string TrackTitle { get; protected set; }
		/// <summary>
		/// Set for default items (for example the start item of a tab) that leave no history entry.
		/// </summary>
		public bool DontCreateHistoryItem { get; set; }

		/// <summary>
		/// Cache for getTormeraConcept; the flag below can stop further creation.
		/// </summary>
		private TormeraConcept concept = null;
		private bool allowGenerateTormeraConcept = true;

		protected abstract TormeraConcept createTormeraConcept();

		/// <summary>
		/// Creates the concept on first call while generation is allowed, then returns the cached
		/// one. If createTormeraConcept returns null, as TrackProposal's does, nothing is cached
		/// and creation runs again on every call. Turning generation off later does not clear a
		/// concept that is already cached.
		/// </summary>
		public TormeraConcept getTormeraConcept()
		{
			if (concept == null && allowGenerateTormeraConcept)
				concept = createTormeraConcept();

			return concept;
		}

		public void setGenerateTormeraConcept(bool allow)
		{
			allowGenerateTormeraConcept = allow;
		}

		protected abstract bool hasSameProposalData(SearchProposalItem other);

		/// <summary>
		/// The type check runs first, so the subclass comparisons only ever see proposals of their
		/// own kind. An artist proposal and a track proposal with equal uid strings are therefore
		/// never equal.
		/// </summary>
		public bool Equals(SearchProposalItem other)
		{
			if (other == null) return false;
			return SearchProposalType == other.SearchProposalType && hasSameProposalData(other);
		}

		/// <summary>
		/// Returns null when the name is null or empty, or when the synchronous lookup yields an
		/// artist with an empty uid. Otherwise it wraps the lookup result.
		/// </summary>
		public static ArtistProposal getArtistProposalFromCacheOrServer(string artistName)
		{
			if (!string.IsNullOrEmpty(artistName))
			{
				var ad = ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistDataByName_Synch(artistName, null);
				if (!string.IsNullOrEmpty(ad.ArtistUID))
				{
					return new ArtistProposal(ad);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when the API gives no track; the input strings are passed on unchecked.
		/// </summary>
		public static ArtistTrackProposal getArtistTrackProposalFromServer(string artistName, string trackTitle)
		{
			var track = IxroVex.TormeraServerAPI.ArtistBrowserAPI.getArtistTrack(artistName, trackTitle, true);
			if (track != null)
				return new ArtistTrackProposal(track);

			return null;
		}
	}

	public abstract class WishableSearchProposalItem : SearchProposalItem, Wishlist.IWishableItem
	{
		public WishableSearchProposalItem(ProposalType type)
			: base(type)
		{
		}

		/// <summary>
		/// The wished flag is only stored here, and the wish item is built once on first request
		/// and then reused.
		/// </summary>
		private bool isWished = false;
		private Wishlist.BaseWish wishItem = null;
		protected abstract Wishlist.BaseWish createWishItem();

		bool Wishlist.IWishableItem.isWished()
		{
			return isWished;
		}

		void Wishlist.IWishableItem.setWished(bool wished)
		{
			isWished = wished;
		}

		Wishlist.BaseWish Wishlist.IWishableItem.getWishItem()
		{
			if (wishItem == null)
				wishItem = createWishItem();

			return wishItem;
		}
	}

	/// <summary>
	/// Represents an artist that is used as a possible Proposal for an artist track search
	/// </summary>
	public class ArtistProposal : WishableSearchProposalItem
	{
		/// <summary>
		/// The single shared EmptyProposal is built through the private constructor, so its uid and
		/// name are the base's empty strings and its CoverUrl is null.
		/// </summary>
		static ArtistProposal()
		{
			EmptyProposal = new ArtistProposal();
		}
		public static ArtistProposal EmptyProposal { get; private set; }

		private ArtistProposal()
			: base(ProposalType.Artist)
		{
		}

		/// <summary>
		/// The base constructor's assignment to the display text still succeeds, but reads through
		/// this override always return the current ArtistName.
		/// </summary>
		public override string SearchProposal_DisplayText
		{
			get { return ArtistName; }
		}

		public ArtistProposal(Artist serverData)
			: base(ProposalType.Artist)
		{
			ArtistUid = serverData.artistUID;
			ArtistName = serverData.artist;
			CoverUrl = serverData.coverUrl;
		}

		public ArtistProposal(ArtistData serverData)
			: base(ProposalType.Artist)
		{
			ArtistUid = serverData.ArtistUID;
			ArtistName = serverData.ArtistName;
			CoverUrl = serverData.ImageUriString;
		}

		/// <summary>
		/// This constructor and the concept constructor below set no cover, so CoverUrl stays null.
		/// </summary>
		public ArtistProposal(MusicSearchArtist musicSearchArtist)
			: base(ProposalType.Artist)
		{
			ArtistUid = musicSearchArtist.ArtistUID;
			ArtistName = musicSearchArtist.ArtistName;
		}

		public ArtistProposal(TormeraConcept_Artist artist)
			: base(ProposalType.Artist)
		{
			ArtistUid = artist.ArtistUid;
			ArtistName = artist.ArtistName;
		}


		public string CoverUrl { get; private set; }

		/// <summary>
		/// Uses culture-sensitive string.Compare. Two empty uids compare equal, so proposals
		/// without a uid, including EmptyProposal, match each other.
		/// </summary>
		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			return string.Compare(ArtistUid, other.ArtistUid) == 0;
		}

		protected override Wishlist.BaseWish createWishItem()
		{
			return new Wishlist.ArtistWish(ArtistUid, ArtistName);
		}

		protected override TormeraConcept createTormeraConcept()
		{
			return new TormeraConcept_Artist(ArtistName, ArtistUid);
		}
	}

	/// <summary>
	/// Represents an artist-track combination that is used as a possible Proposal for an artist track search
	/// </summary>
	public class ArtistTrackProposal : WishableSearchProposalItem
	{
		public ArtistTrackProposal(Track track)
			: base(ProposalType.ArtistTrack)
		{
			// Artist "A" and title "B" give "A - B"; a null or empty artist leaves just the title.
			SearchProposal_DisplayText = string.IsNullOrEmpty(track.artist) ? track.title : track.artist + " - " + track.title;
			ArtistUid = track.artistUID;
			TrackUid = track.trackUID;
			ArtistName = track.artist;
			TrackTitle = track.title;
		}

		public ArtistTrackProposal(TormeraConcept_ArtistTrack concept)
			: base(ProposalType.ArtistTrack)
		{
			SearchProposal_DisplayText = string.IsNullOrEmpty(concept.Artist) ? concept.Title : concept.Artist + " - " + concept.Title;
			ArtistUid = concept.ArtistUid;
			TrackUid = concept.TrackUid;
			ArtistName = concept.Artist;
			TrackTitle = concept.Title;
		}

		public ArtistTrackProposal(MusicSearchArtistTrack track)
			: base(ProposalType.ArtistTrack)
		{
			// This constructor always adds the artist prefix, so an empty artist name gives " - "
			// followed by the title.
			SearchProposal_DisplayText = track.ArtistName + " - " + track.TrackName;
			ArtistUid = track.ArtistUID;
			TrackUid = track.ArtistTrackUID;
			ArtistName = track.ArtistName;
			TrackTitle = track.TrackName;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			// Equality rests on the track uid alone; the artist uid is ignored.
			return string.Compare(TrackUid, other.TrackUid) == 0;
		}

		protected override Wishlist.BaseWish createWishItem()
		{
			return new Wishlist.TrackWish(TrackUid, ArtistName, TrackTitle);
		}

		protected override TormeraConcept createTormeraConcept()
		{
			// The concept is built from the whole proposal, so every field set by the constructor
			// is available to it.
			return new TormeraConcept_ArtistTrack(this);
		}
	}

	/// <summary>
	/// Represents a track that is used as a possible Proposal for a track search
	/// </summary>
	public class TrackProposal : WishableSearchProposalItem
	{
		/// <summary>
		/// Only the title and track uid are filled; the artist fields keep the base's empty
		/// strings.
		/// </summary>
		public TrackProposal(Track track)
			: base(ProposalType.Track)
		{
			SearchProposal_DisplayText = track.title;
			TrackTitle = track.title;
			TrackUid = track.trackUID;
		}

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			return string.Compare(TrackUid, other.TrackUid) == 0;
		}

		protected override Wishlist.BaseWish createWishItem()
		{
			// The wish carries only the track uid; its artist and title are empty strings.
			return new Wishlist.TrackWish(TrackUid, string.Empty, string.Empty);
		}

		protected override TormeraConcept createTormeraConcept()
		{
			// Track proposals have no concept, so getTormeraConcept always returns null for them.
			return null;
		}
	}
}
