/*
 * Builds the requests that report one stream's ripping events to the server, plus the request that
 * asks for the stream's mirrors. Every report goes through report, which adds the stream id and a
 * per-stream request number to the body and then builds a POST. The numbers come from a dictionary
 * shared by all instances and threads. The mirror lookup is a plain GET and takes no number. The
 * public methods only shape each body: the flags of a ripping item, a tag text, cut results as
 * text and an optional stream position turned into a nested dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using AutoRip;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Reports of the radio ripping to the server (connection, stream tags, track cut results),
	/// each numbered per stream so the server sees their order, and the mirrors of a stream.
	/// Paths: broadcaststream/{streamUID}/{report} (POST), broadcaststream/{streamUID}/mirrors (GET).
	/// </summary>
	public class BroadcastStreamAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "broadcaststream";

		/// <summary>
		/// Last number handed out per stream id. It is shared across all instances and threads and
		/// is emptied only by resetRequestNumberForAllStreams, after which every stream starts
		/// again at 1.
		/// </summary>
		private static readonly ConcurrentDictionary<string, int> requestNumbers = new ConcurrentDictionary<string, int>();

		protected BroadcastStreamAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// A new session starts the numbering anew.
		/// </summary>
		public static void resetRequestNumberForAllStreams()
		{
			requestNumbers.Clear();
		}

		/// <summary>
		/// The first call for a stream gives 1, later calls give 2, 3 and so on: AddOrUpdate stores
		/// 1 for a new key, otherwise the old value plus one, and returns what it stored. A null id
		/// is counted under the empty string because the dictionary refuses null keys, so all
		/// null-id reports share one sequence.
		/// </summary>
		private static int nextRequestNumber(string streamUID)
		{
			return requestNumbers.AddOrUpdate(streamUID ?? string.Empty, 1, (k, n) => n + 1);
		}

		/// <summary>
		/// Writes streamUID and requestNumber into the caller's dictionary in place, replacing any
		/// keys of those names. The number is drawn here, when the request object is built, so
		/// reports should be built in the order the server is meant to see them.
		/// </summary>
		private static BroadcastStreamAPI report(string streamUID, string report, Dictionary<string, object> body)
		{
			body["streamUID"] = streamUID;
			body["requestNumber"] = nextRequestNumber(streamUID);
			return new BroadcastStreamAPI(POST(Functionality, "broadcaststream/" + streamUID + "/" + report, body, false));
		}

		/// <summary>
		/// A missing position yields null, so the body still carries a position key, with a null
		/// value, instead of leaving it out.
		/// </summary>
		private static object position(Broadcast_TrackPosition pos)
		{
			if (pos == null)
				return null;
			return new Dictionary<string, object>
			{
				{ "characteristicSequence", pos.characteristicSequence },
				{ "offset", pos.offset },
				{ "totalDownloaded", pos.totalDownloaded }
			};
		}

		/// <summary>
		/// Only reads, and takes no request number, so asking for mirrors never shifts the
		/// numbering of the stream's reports.
		/// </summary>
		public static BroadcastStreamAPI GetMirrors(string streamUID)
		{
			return new BroadcastStreamAPI(GET(Functionality, "broadcaststream/" + streamUID + "/mirrors"));
		}

		public static BroadcastStreamAPI RippingConnectionSucceeded(string streamUID, string mirrorUrl, string icyHeader, DateTime time)
		{
			return report(streamUID, "connectionsucceeded", new Dictionary<string, object>
			{
				{ "mirror", mirrorUrl },
				{ "icyHeader", icyHeader },
				{ "time", getExpectedFormatUTC(time) }
			});
		}

		public static BroadcastStreamAPI RippingConnectionEnded(string streamUID, string reason, string mirrorUrl)
		{
			return report(streamUID, "connectionended", new Dictionary<string, object>
			{
				{ "reason", reason },
				{ "mirror", mirrorUrl }
			});
		}

		public static BroadcastStreamAPI RippingConnectionFailed(string streamUID, string mirrorUrl, string httpStatus)
		{
			return report(streamUID, "connectionfailed", new Dictionary<string, object>
			{
				{ "mirror", mirrorUrl },
				{ "httpStatus", httpStatus }
			});
		}

		/// <summary>
		/// Tells what the connection is used for (listening, manual, automatic, wish hunting, timer).
		/// </summary>
		public static BroadcastStreamAPI RippingConnectionTypeChanged(RTRippingItem item)
		{
			// With no item nothing is built or numbered and null is returned, so callers must
			// check the result before using it.
			if (item == null)
				return null;
			return report(item.StreamUID, "connectiontype", new Dictionary<string, object>
			{
				{ "listening", item.IsListening },
				{ "manual", item.IsManual },
				{ "automatic", item.IsAutomatic },
				{ "wishhunting", item.IsWishHunting },
				{ "recordingtimer", item.IsRecordingTimer },
				{ "continuous", item.IsContinous }
			});
		}

		public static BroadcastStreamAPI ShoutcastTagChanged(string streamUID, string tagString, Broadcast_TrackPosition pos)
		{
			return report(streamUID, "tagchanged", new Dictionary<string, object>
			{
				{ "tag", tagString },
				{ "position", position(pos) }
			});
		}

		public static BroadcastStreamAPI TrackCutBegin(TrackCutBeginResult result, string streamUID, Broadcast_TrackPosition pos, object songID, string method, int qualityThresholdLevel)
		{
			// The result goes as its ToString text; songID and method are passed as given, even
			// when null.
			return report(streamUID, "trackcutbegin", new Dictionary<string, object>
			{
				{ "result", result.ToString() },
				{ "songID", songID },
				{ "position", position(pos) },
				{ "method", method },
				{ "qualityThresholdLevel", qualityThresholdLevel }
			});
		}

		public static BroadcastStreamAPI TrackCutEnd(TrackCutEndResult result, string streamUID, Broadcast_TrackPosition pos, object songID, string method, int qualityThresholdLevel)
		{
			return report(streamUID, "trackcutend", new Dictionary<string, object>
			{
				{ "result", result.ToString() },
				{ "songID", songID },
				{ "position", position(pos) },
				{ "method", method },
				{ "qualityThresholdLevel", qualityThresholdLevel }
			});
		}

		public static BroadcastStreamAPI TrackCutRealignment(TrackCutRealignmentResult result, string streamUID, object songID)
		{
			return report(streamUID, "trackcutrealignment", new Dictionary<string, object>
			{
				{ "result", result.ToString() },
				{ "songID", songID }
			});
		}
	}
}
