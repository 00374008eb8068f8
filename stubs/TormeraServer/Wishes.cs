// Part of the Tormera server stand-in (see Program.cs): the user's wish lists (wishlist/...): add and remove
// wishes, and starting/stopping a client's fulfilment job. Changes reach the client as list events of the resources "wishlists" and "wishes".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	public static class Wishes
	{
		private static Catalogue Cat { get { return Program.Cat; } }
		private const string NS = JData.NS_WISH;

		public static JObject FulfillmentState(int fulfilled, string state, Fulfillment f = null)
		{
			return J.O(NS + "FulfillmentState", "state", state, "fulfilledReason", state == "stoppedByReason" ? "fulfilled" : "none",
				"numFulfilledInJob", fulfilled, "numToBefulfilledInJob", "unlimited", "numCurrentlyRecordingInJob", state == "ongoing" ? 1 : 0,
				"numFulfilledBecauseLocallyAvailable", 0, "numNotFulfilledBecauseExhausted", 0, "sizeFulfilledInJob", fulfilled * 5,
				"lastFulfillmentStart", f?.Started.ToString("yyyy-MM-ddTHH:mm:ssZ"),
				"runningRefinement", (bool?)f?.Job?["keepRunningEvenIfAllWishesAreFulfilled"] == true ? "keepRunningEvenIfAllWishesAreFulfilled" : null);
		}

		/// <summary>A wish list with the client that fulfils it (if a job was started).</summary>
		public static JObject WishlistItem(Session s, CatWishlist w)
		{
			JObject o = J.O(NS + "Wishlist", "itemID", Cat.Id(w.uid), "name", w.name, "wishlistUID", w.uid, "numWishes", w.wishes.Count);
			Fulfillment f;
			var clients = new List<JToken>();
			if (s.Fulfillments.TryGetValue(w.uid, out f))
			{
				clients.Add(J.O(NS + "ClientForDisplay", "clientUID", f.ClientUID, "fulfillmentState", FulfillmentState(w.found.Count, f.State, f),
					"fulfillmentJob", f.Job == null ? null : WithType(f.Job.DeepClone() as JObject, NS + "FulfillmentJob")));
			}
			o["fulfillingClients"] = J.A(clients);
			return o;
		}

		/// <summary>The job as the client sent it, typed for the answer.</summary>
		private static JObject WithType(JObject job, string type)
		{
			JObject o = J.O(type);
			foreach (JProperty p in job.Properties()) o[p.Name] = p.Value;
			return o;
		}

		/// <summary>The list items of the given wishes, each followed by the tracks found for it (ResultingTrack, groupID = the wish).</summary>
		public static List<JToken> WishItems(CatWishlist wl, IEnumerable<CatWish> wishes)
		{
			List<JToken> items = new List<JToken>();
			foreach (CatWish w in wishes)
			{
				List<CatTrack> found = wl.found.Select(Cat.Track).Where(t => t != null && !string.IsNullOrEmpty(w.uid) && (t.artist == w.uid || t.album == w.uid || t.uid == w.uid
					|| (Cat.Compilation(w.uid)?.tracks.Contains(t.uid) ?? false))).ToList();
				JObject o = null;
				switch (w.kind)
				{
					case "artist":
						CatArtist a = Cat.Artist(w.uid);
						o = J.O(NS + "Artist", "artist", a?.name ?? w.artist, "artistUID", a?.uid, "coverUrl", a == null ? null : "artists/" + a.uid + ".jpg", "importance", a?.weight ?? 0);
						break;
					case "album":
						CatAlbum al = Cat.Album(w.uid);
						o = J.O(NS + "Album", "name", al?.name ?? w.title, "albumUID", al?.uid, "albumArtist", Cat.Artist(al?.artist)?.name ?? w.artist,
							"coverUrl", al == null ? null : "covers/" + al.uid + ".jpg", "year", al?.year, "importance", 0.5);
						break;
					case "compilation":
						CatCompilation c = Cat.Compilation(w.uid);
						o = J.O(NS + "Compilation", "compilation", c?.name ?? w.title, "compilationUID", c?.uid, "coverUrl", c == null ? null : "covers/" + c.uid + ".jpg", "year", c?.year, "importance", 0.5);
						break;
					default:
						CatTrack t = Cat.Track(w.uid);
						o = J.O(NS + "Track", "title", t?.title ?? w.title, "trackUID", t?.uid, "artist", Cat.Artist(t?.artist)?.name ?? w.artist,
							"album", Cat.Album(t?.album)?.name, "coverURL", t == null ? null : "covers/" + t.album + ".jpg", "trackNr", t?.nr, "importance", t?.importance ?? 0);
						break;
				}
				int wishId = Cat.Id(wl.uid + "/" + w.Key);
				o["itemID"] = wishId;
				o["clientState"] = J.O(NS + "ClientState", "isReviewedTrackVersionExisting", found.Count > 0, "numLocallyAvailable", found.Count);
				o["fulfillmentState"] = FulfillmentState(found.Count, found.Count > 0 ? "Idle" : "NA");
				items.Add(o);
				foreach (CatTrack t in found)
				{
					items.Add(J.O(NS + "ResultingTrack", "itemID", Cat.Id(wl.uid + "/" + w.Key + "/" + t.uid), "groupID", wishId,
						"title", t.title, "trackUID", t.uid, "artist", Cat.Artist(t.artist)?.name, "album", Cat.Album(t.album)?.name,
						"coverURL", "covers/" + t.album + ".jpg", "trackNr", t.nr,
						"clientState", J.O(NS + "ClientState", "isReviewedTrackVersionExisting", true, "numLocallyAvailable", 1),
						"fulfillmentState", FulfillmentState(1, "Idle")));
				}
			}
			return items;
		}

		/// <summary>A wish as the client sends it ({kind, uid, artist, title}); a missing uid is looked up by name.</summary>
		private static CatWish ToWish(JObject o)
		{
			CatWish w = new CatWish { kind = ((string)o["kind"] ?? "track").ToLowerInvariant(), uid = (string)o["uid"], artist = (string)o["artist"], title = (string)o["title"] };
			if (string.IsNullOrEmpty(w.uid))
			{
				switch (w.kind)
				{
					case "artist": w.uid = Cat.ArtistByName(w.artist ?? w.title)?.uid; break;
					case "album": w.uid = Cat.albums.FirstOrDefault(a => Catalogue.Eq(a.name, w.title))?.uid; break;
					case "compilation": w.uid = Cat.compilations.FirstOrDefault(c => Catalogue.Eq(c.name, w.title))?.uid; break;
					default: w.uid = Cat.tracks.FirstOrDefault(t => Catalogue.Eq(t.title, w.title) && (w.artist == null || Catalogue.Eq(Cat.Artist(t.artist)?.name, w.artist)))?.uid; break;
				}
			}
			return w;
		}

		private static void Event(Session s, string type, string resource, params object[] kv)
		{
			ResourceState state = s.Resource(resource);
			JObject e = J.O("jData.events.List." + type, "functionality", "wishlist", "resource", resource, "revision", state.Revision);
			for (int i = 0; i + 1 < kv.Length; i += 2) e[(string)kv[i]] = J.Tok(kv[i + 1]);
			s.Queue(e);
		}

		public static JToken Answer(Req req)
		{
			Session s = req.Session;
			string a = req.Seg.ElementAtOrDefault(1) ?? string.Empty;
			CatWishlist list = s.Wishlists.FirstOrDefault(w => Catalogue.Eq(w.uid, a));
			if (list == null) throw new ServerException(404, 33, "unknown wish list: " + a);
			string call = string.Join("/", req.Seg.Skip(2)).ToLowerInvariant();
			switch (call)
			{
				case "wishes/add":
				{
					var added = (req.Body?["wishes"] as JArray ?? new JArray()).OfType<JObject>().Select(ToWish)
						.Where(w => !list.wishes.Any(x => x.Key == w.Key)).ToList();
					CatWish last = list.wishes.LastOrDefault();
					list.wishes.AddRange(added);
					if (added.Count > 0)
					{
						Event(s, "InsertItems", "wishes", "data", J.A(WishItems(list, added)), "predecessorItemID", last == null ? (int?)null : Cat.Id(list.uid + "/" + last.Key));
						Event(s, "ReplaceItems", "wishlists", "data", J.A(new[] { (JToken)WishlistItem(s, list) }));
					}
					return J.O(null, "ok", true, "added", added.Count, "numWishes", list.wishes.Count);
				}
				case "wishes/remove":
				{
					HashSet<int> ids = new HashSet<int>(req.L("itemIDs").Select(x => int.TryParse(x, out int i) ? i : -1));
					int removed = list.wishes.RemoveAll(w => ids.Contains(Cat.Id(list.uid + "/" + w.Key)));
					if (removed > 0)
					{
						Event(s, "RefreshList", "wishes");
						Event(s, "ReplaceItems", "wishlists", "data", J.A(new[] { (JToken)WishlistItem(s, list) }));
					}
					return J.O(null, "ok", true, "removed", removed, "numWishes", list.wishes.Count);
				}
				case "fulfillment/start":
				{
					string client = req.P("clientUID");
					if (string.IsNullOrEmpty(client)) throw new ServerException(400, 34, "clientUID is missing");
					if (list.wishes.Count == 0) throw new ServerException(400, 35, "the wish list is empty");
					s.Fulfillments[list.uid] = new Fulfillment { ClientUID = client, Job = req.Body?["fulfillmentJob"] as JObject, State = "ongoing" };
					Event(s, "ReplaceItems", "wishlists", "data", J.A(new[] { (JToken)WishlistItem(s, list) }));
					return J.O(null, "ok", true, "state", "ongoing");
				}
				case "fulfillment/stop":
				{
					Fulfillment f;
					if (!s.Fulfillments.TryGetValue(list.uid, out f) || !Catalogue.Eq(f.ClientUID, req.P("clientUID")))
						throw new ServerException(400, 36, "no fulfilment of this client runs");
					f.State = req.B("finishRecordingsFirst", false) ? "stopping" : "stoppedByUser";
					foreach (string stream in s.Listening)
					{
						s.Queue(J.O("jData.events.StopListen", "functionality", "broadcaststream", "streamUID", stream));
					}
					s.Listening.Clear();
					Event(s, "ReplaceItems", "wishlists", "data", J.A(new[] { (JToken)WishlistItem(s, list) }));
					return J.O(null, "ok", true, "state", f.State);
				}
			}
			throw new ServerException(404, 404, "unknown wish list call: " + call);
		}
	}
}
