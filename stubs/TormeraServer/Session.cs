// Part of the Tormera server stand-in (see Program.cs): one client session and what the server keeps for it
// (the view each resource shows and its revision, favourites, pins, recently heard stations, queued events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	/// <summary>What one resource (radio, podcast, tvtab, dashboard, a search ...) currently shows.</summary>
	public class ResourceState
	{
		public int Revision;
		/// <summary>The view path below /broadcast/{resource}/ plus its query, e.g. "genre/g-rock" or "search?query=rock".</summary>
		public string Current;
		public Stack<string> History = new Stack<string>();
		/// <summary>A track search's groups (track itemID) that hold more results than were sent: the group's first result (the row the client shows), then the held-back ones.</summary>
		public Dictionary<int, List<JToken>> HeldBack = new Dictionary<int, List<JToken>>();
		/// <summary>The results held back for "show all" (each group's list less its shown row).</summary>
		public int HeldBackCount { get { return HeldBack.Values.Sum(h => h.Count - 1); } }
	}

	/// <summary>A wish list's fulfilment job on one client.</summary>
	public class Fulfillment
	{
		public string ClientUID;
		public JObject Job;
		/// <summary>jData FulfillmentState.State name: ongoing, stopping, stoppedByUser ...</summary>
		public string State;
		public DateTime Started = DateTime.UtcNow;
	}

	/// <summary>A search the server asked the client to run with its plugins (DoSearch).</summary>
	public class ClientSearch
	{
		public string Resource;
		public int Revision;
		public List<CatTrack> Tracks = new List<CatTrack>();
		public int Received;
		/// <summary>The results a group shows at most, and those the client was sent.</summary>
		public int Limit;
		public List<JToken> Shown = new List<JToken>();
	}

	public class Session
	{
		public string Id;
		public string User;
		public DateTime Created = DateTime.UtcNow;
		public List<CatFavlist> Favlists;
		/// <summary>uids the user marked as favourite (stations, podcasts, programmes).</summary>
		public HashSet<string> Favorites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Navigation URLs of pinned views.</summary>
		public HashSet<string> Pinned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Station uids the user banned.</summary>
		public HashSet<string> Banned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Recently heard station uids, newest first.</summary>
		public List<string> Lru = new List<string>();
		/// <summary>Streams the client reports as being recorded.</summary>
		public HashSet<string> Recording = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, string> Templists = new Dictionary<string, string>();
		/// <summary>The user's wish lists (a copy of the catalogue's that the session may change).</summary>
		public List<CatWishlist> Wishlists;
		/// <summary>Fulfilment per wish list uid: the client that runs it, its job and its state.</summary>
		/// <summary>Set by session/capabilities: the client searches with its plugins (these sources).</summary>
		/// <summary>Streams the client was asked to listen to for wished tracks (StartListen sent, StopListen not yet).</summary>
		public HashSet<string> Listening = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public bool CanSearch;
		public List<string> SearchSources = new List<string>();
		public Dictionary<string, ClientSearch> Searches = new Dictionary<string, ClientSearch>();
		public Dictionary<string, Fulfillment> Fulfillments = new Dictionary<string, Fulfillment>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, ResourceState> resources = new Dictionary<string, ResourceState>(StringComparer.OrdinalIgnoreCase);
		private readonly Queue<JObject> events = new Queue<JObject>();

		public Session(string id, string user, Catalogue cat)
		{
			Id = id;
			User = user;
			Favlists = cat.favlists.Select(f => f.Copy()).ToList();
			Wishlists = cat.wishlists.Select(w => w.Copy()).ToList();
			foreach (CatFavlist f in Favlists)
			{
				foreach (string s in f.stations) Favorites.Add(s);
			}
		}

		public ResourceState Resource(string name)
		{
			lock (resources)
			{
				ResourceState state;
				if (!resources.TryGetValue(name ?? string.Empty, out state))
				{
					state = new ResourceState();
					resources[name ?? string.Empty] = state;
				}
				return state;
			}
		}

		public List<KeyValuePair<string, ResourceState>> Resources()
		{
			lock (resources)
			{
				return resources.ToList();
			}
		}

		public void Queue(JObject evt)
		{
			lock (events)
			{
				events.Enqueue(evt);
				Monitor.PulseAll(events);
			}
		}

		/// <summary>Waits up to the timeout for events and hands back all that are queued (long poll).</summary>
		public List<JObject> Poll(int timeoutSeconds)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(Math.Max(0, Math.Min(timeoutSeconds, 30)));
			lock (events)
			{
				while (events.Count == 0)
				{
					TimeSpan left = until - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || !Monitor.Wait(events, left))
					{
						break;
					}
				}
				List<JObject> list = events.ToList();
				events.Clear();
				return list;
			}
		}
	}
}
