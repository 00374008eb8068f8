// Replaces the server's data model library (jData.wishlist): the wish lists the Tormera server keeps for
// the user (wished artists/albums/compilations/tracks, tracks found for them, the fulfilment job and its
// state per client).
using System;
using System.Collections.Generic;

namespace jData.wishlist
{
	/// <summary>A wished artist.</summary>
	public class Artist : ListItem
	{
		public string artist;
		public string artistUID;
		public string coverUrl;
		public double importance;
		public ClientState clientState;
		public FulfillmentState fulfillmentState;
	}

	/// <summary>A wished album.</summary>
	public class Album : ListItem
	{
		public string name;
		public string albumUID;
		public string albumArtist;
		public string coverUrl;
		public string year;
		public double importance;
		public ClientState clientState;
		public FulfillmentState fulfillmentState;
	}

	/// <summary>A wished compilation (chart, sampler).</summary>
	public class Compilation : ListItem
	{
		public string compilation;
		public string compilationUID;
		public string coverUrl;
		public string year;
		public double importance;
		public ClientState clientState;
		public FulfillmentState fulfillmentState;
	}

	/// <summary>A wished track.</summary>
	public class Track : ListItem
	{
		public string title;
		public string trackUID;
		public string artist;
		public string album;
		public string coverURL;
		public string trackNr;
		public double importance;
		public ClientState clientState;
		public FulfillmentState fulfillmentState;
	}

	/// <summary>A track found (recorded or loaded) for a wish.</summary>
	public class ResultingTrack : ListItem
	{
		public string title;
		public string trackUID;
		public string artist;
		public string album;
		public string coverURL;
		public string trackNr;
		public ClientState clientState;
		public FulfillmentState fulfillmentState;
	}

	/// <summary>What this client has of a wish.</summary>
	public class ClientState
	{
		public bool isReviewedTrackVersionExisting;
		public int numLocallyAvailable;
	}

	/// <summary>State of the fulfilment of a wish or a wish list on a client.</summary>
	public class FulfillmentState
	{
		public enum State
		{
			NA,
			Idle,
			ongoing,
			awaitingNewWishes,
			stopping,
			stoppedByUser,
			stoppedByReason,
			dataExhausted,
			Unfinished_Downloading,
			Unfinished_Waiting,
			LimitReached,
		}

		public enum FulfilledReason
		{
			none,
			fulfilled,
			limitReached,
			exhausted,
		}

		public State state;
		public FulfilledReason fulfilledReason;
		/// <summary>Start of the last fulfilment, as date text.</summary>
		public string lastFulfillmentStart;
		/// <summary>"unlimited" or a number.</summary>
		public string numToBefulfilledInJob;
		public int numFulfilledInJob;
		public int numCurrentlyRecordingInJob;
		public int numFulfilledBecauseLocallyAvailable;
		public int numNotFulfilledBecauseExhausted;
		/// <summary>Megabytes (or minutes for end-time jobs) fulfilled in the job.</summary>
		public int sizeFulfilledInJob;
		/// <summary>e.g. "keepRunningEvenIfAllWishesAreFulfilled".</summary>
		public string runningRefinement;
	}

	/// <summary>The fulfilment job a client runs for a wish list.</summary>
	public class FulfillmentJob
	{
		public class RecordRadio
		{
			/// <summary>Minimum bitrate per format; null leaves the format off.</summary>
			public class FormatToMinumumBitrate
			{
				public int? mp3;
				public int? aac;
				public int? wma;
			}

			public FormatToMinumumBitrate formatToMinumumBitrate;
		}

		public class DownloadPortal
		{
		}

		public class PerWishedConceptTargetLimits
		{
			public string maxVersionsPerTrack;
			public string maxTracksPerArtist;
			/// <summary>e.g. "collectionCounts".</summary>
			public string limitTargetType;
			/// <summary>"tophits", "wellknown", "discography" or anything else for everything.</summary>
			public string strategyArtistWishes;
		}

		public class PerFulfillmentSessionLimits
		{
			/// <summary>"sizeOfFilesAdded", "endTime" or "unlimited".</summary>
			public string limitType;
			public double? sizeOfFilesAdded;
			/// <summary>End time as date text.</summary>
			public string time;
		}

		/// <summary>"audio", "video" or "av".</summary>
		public string av;
		/// <summary>null: radio recording is off.</summary>
		public RecordRadio recordRadio;
		/// <summary>null: loading from download portals is off.</summary>
		public DownloadPortal downloadPortal;
		public bool keepRunningEvenIfAllWishesAreFulfilled;
		public PerWishedConceptTargetLimits perWishedConceptTargetLimits;
		public PerFulfillmentSessionLimits perFulfillmentSessionLimits;
	}

	/// <summary>A client that fulfils a wish list, as shown to the user.</summary>
	public class ClientForDisplay
	{
		public string clientUID;
		public FulfillmentState fulfillmentState;
		public FulfillmentJob fulfillmentJob;
	}

	/// <summary>A wish list of the user.</summary>
	public class Wishlist : ListItem
	{
		public string name;
		public string wishlistUID;
		public int numWishes;
		public List<ClientForDisplay> fulfillingClients;
	}
}
