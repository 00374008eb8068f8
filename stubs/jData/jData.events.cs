// Replaces the server's data model library (jData.events): the events the Tormera server pushes to the
// client (list updates, entity updates, search requests, wish-hunt listen requests, local track queries,
// and the track begin/end/realignment events that drive cutting of radio recordings).
using System;
using System.Collections.Generic;
using jData.broadcaststream;

namespace jData.events
{
	/// <summary>Base of every server event.</summary>
	public class TormeraAPIEventBase
	{
		/// <summary>The client functionality the event is for (e.g. "radio", "search", "dashboard").</summary>
		public string functionality;
	}

	/// <summary>An event that belongs to a resource (a view the client shows) at a revision.</summary>
	public class LivingAPIEventBase : TormeraAPIEventBase
	{
		public string resource;
		public int revision;
	}

	/// <summary>One batch of server events, as the event channel delivers it.</summary>
	public class EventList
	{
		public System.Collections.Generic.List<TormeraAPIEventBase> events = new System.Collections.Generic.List<TormeraAPIEventBase>();
	}

	/// <summary>The server asks the client to listen to a stream for wished tracks (wish hunting).</summary>
	public class StartListen : TormeraAPIEventBase
	{
		public jData.broadcaststream.radio.ExtendedStreambase stream;
	}

	/// <summary>The server asks the client to stop listening to a stream.</summary>
	public class StopListen : TormeraAPIEventBase
	{
		public string streamUID;
	}

	/// <summary>The server asks which of the given tracks the user's collection holds.</summary>
	public class GetMultipleLocalTracks : TormeraAPIEventBase
	{
		public System.Collections.Generic.List<jData.media.MediaAPITrackQuery> trackQueries = new System.Collections.Generic.List<jData.media.MediaAPITrackQuery>();
	}

	/// <summary>Wish list data of a track the server wants recorded (media load).</summary>
	public class MediaLoad
	{
		public string medialoadItemID;
		public string wishlistUID;
	}

	/// <summary>Base of the track events of a recorded stream.</summary>
	public class TrackBase : TormeraAPIEventBase
	{
		/// <summary>The server's id of this occurrence of a song on the stream.</summary>
		public string songID;
		public string streamUID;

		/// <summary>Text naming song and stream, for the logs.</summary>
		public string logSongAndStream()
		{
			return string.Format("SongId=[{0}] StreamUID=[{1}]", songID, streamUID);
		}
	}

	/// <summary>A track began on the stream.</summary>
	public class TrackBeginBase : TrackBase
	{
		public StreamPosition positionBegin;
		public jData.media.TrackTags trackTags;
		public string trackOccurrenceUID;
		/// <summary>1: look for the silence before the begin position.</summary>
		public int silenceDetection;
		/// <summary>Set when the track was wished (media load).</summary>
		public MediaLoad mediaLoad;
	}

	/// <summary>Begin found by the Shoutcast title change.</summary>
	public class TrackBeginShoutcast : TrackBeginBase
	{
	}

	/// <summary>Begin found by fingerprint.</summary>
	public class TrackBeginFingerprint : TrackBeginBase
	{
		/// <summary>Milliseconds of the track's start that are missing.</summary>
		public int fingerprintStartMissed;
	}

	/// <summary>A track ended on the stream.</summary>
	public class TrackEndBase : TrackBase
	{
		public StreamPosition positionEnd;
		/// <summary>"fine" when the track should be kept.</summary>
		public string status;
	}

	public class TrackEndShoutcast : TrackEndBase
	{
	}

	public class TrackEndFingerprint : TrackEndBase
	{
		/// <summary>Milliseconds missing over the whole track.</summary>
		public int fingerprintOverallMissed;
	}

	/// <summary>Corrected begin and end of a track after it was cut (track cut realignment).</summary>
	public class TrackBaseRealignment : TrackBase
	{
		public StreamPosition positionBegin;
		public StreamPosition positionEnd;
		/// <summary>0: the server rejected the track.</summary>
		public int keep;
		/// <summary>Quality of the cut as text (e.g. "good", "bad").</summary>
		public string cutQuality;
		/// <summary>Milliseconds missing at the start.</summary>
		public int missingStart;
		/// <summary>Milliseconds missing at the end.</summary>
		public int missingEnd;
	}

	public class TrackShoutcastRealignment : TrackBaseRealignment
	{
	}

	public class TrackFingerprintRealignment : TrackBaseRealignment
	{
	}
}

namespace jData.events.List
{
	/// <summary>Replaces items of the resource's list (matched by itemID).</summary>
	public class ReplaceItems : LivingAPIEventBase
	{
		public System.Collections.Generic.List<ListItem> data;
	}

	/// <summary>Inserts items into the resource's list after the item predecessorItemID.</summary>
	public class InsertItems : LivingAPIEventBase
	{
		public System.Collections.Generic.List<ListItem> data;
		public int? predecessorItemID;
	}

	/// <summary>Tells the client to reload the resource's list.</summary>
	public class RefreshList : LivingAPIEventBase
	{
	}
}

namespace jData.events.Entity
{
	/// <summary>An update of one object (not a list item) of a resource.</summary>
	public class EntityAPIEventBase : LivingAPIEventBase
	{
		/// <summary>Name of the object, e.g. "accumulationInformation".</summary>
		public string livingobject;
		public object data;
	}

	public class ReplaceEntity : EntityAPIEventBase
	{
	}

	/// <summary>How far the server's search has come: results found, shown, state.</summary>
	public class TrackSearchResultsAccumulationInformationEntityItem
	{
		public int resultsAvailable;
		public int resultsDisplayed;
		/// <summary>"ongoing" while the search runs.</summary>
		public string searchState;

		public override string ToString()
		{
			return string.Format("accumulation: available={0}, displayed={1}, state={2}", resultsAvailable, resultsDisplayed, searchState);
		}
	}
}

namespace jData.events.Search
{
	/// <summary>The server asks the client to search with its plugins.</summary>
	public class DoSearch : TormeraAPIEventBase
	{
		public string searchId;
		public string searchString;
		public System.Collections.Generic.List<string> plugins = new System.Collections.Generic.List<string>();
		/// <summary>Seconds.</summary>
		public int maximumSearchDuration;
		public int maximumNumberOfResultPagesToVisit;
	}
}
