// Stand-in for the Tormera server: the program's server (discovery, sessions, the catalogue of radio, music,
// TV, podcasts and dashboard, search, wishlists, favourites, templists, events, and the Dialog API server).
// A small HTTP program on 127.0.0.1 that answers each path the client classes in src/IxroVex/TormeraServerAPI
// (and Dialog_API/ServerCommunicationHelper) call, by selecting and paging from the catalogue data file beside
// it (catalogue.json) according to the request's parameters. Answers are JSON in the form of the client's
// jData classes ("$type" names the class). Sign-in is plain: any non-empty user name and password opens a
// session. The Dialog API never reports a purchase (the buy-now button stays in its unpaid state).
//
// Usage: mono TormeraServer.exe <port> [catalogue.json]     (listens on http://127.0.0.1:<port>/)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	/// <summary>An error the server answers with: HTTP status plus the server's error object.</summary>
	public class ServerException : Exception
	{
		public int Status;
		public int ErrorNo;
		public string Action;

		public ServerException(int status, int errorNo, string description, string action = null) : base(description)
		{
			Status = status;
			ErrorNo = errorNo;
			Action = action;
		}
	}

	/// <summary>One request: method, path segments, query parameters and the JSON body.</summary>
	public class Req
	{
		public string Method;
		public string Path;
		public string[] Seg;
		public NameValueCollection Query;
		public JObject Body;
		public Session Session;

		/// <summary>A parameter from the query or, for POSTs, from the body. Values some client calls encode twice are decoded again.</summary>
		public string P(string name, string def = null)
		{
			string v = Query[name];
			if (v == null && Body != null)
			{
				JToken t = Body.GetValue(name, StringComparison.OrdinalIgnoreCase);
				if (t != null && t.Type != JTokenType.Null)
				{
					v = t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
				}
			}
			if (v != null && (v.Contains("%") || v.Contains("+")) && Path.StartsWith("media/kind/music/", StringComparison.OrdinalIgnoreCase))
			{
				v = HttpUtility.UrlDecode(v);
			}
			return v ?? def;
		}

		public int I(string name, int def)
		{
			int v;
			return int.TryParse(P(name), out v) ? v : def;
		}

		public bool B(string name, bool def)
		{
			bool v;
			return bool.TryParse(P(name), out v) ? v : def;
		}

		public List<string> L(string name)
		{
			JToken t = Body?.GetValue(name, StringComparison.OrdinalIgnoreCase);
			if (t is JArray)
			{
				return ((JArray)t).Select(x => x.Type == JTokenType.String ? (string)x : x.ToString()).ToList();
			}
			string v = P(name);
			return string.IsNullOrEmpty(v) ? new List<string>() : v.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}
	}

	public static class Program
	{
		public static readonly DateTime Started = DateTime.UtcNow;
		public static Catalogue Cat;
		public static string OwnAddress;
		private static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		private static int sessionCounter;

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: TormeraServer.exe <port> [catalogue.json]");
				return 2;
			}
			string catPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json");
			Cat = Catalogue.Load(catPath);
			OwnAddress = "127.0.0.1:" + port;

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("TormeraServer stand-in listening on http://" + OwnAddress + "/ (catalogue " + catPath + ")");

			Timer ticker = new Timer(_ => Broadcast.PushNowPlaying(), null, 30000, 30000);
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					break;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
			GC.KeepAlive(ticker);
			return 0;
		}

		private static void Handle(HttpListenerContext ctx)
		{
			int status = 200;
			string text;
			try
			{
				Req req = Parse(ctx.Request);
				JToken answer = Route(req);
				text = answer == null ? "null" : answer.ToString(Formatting.None);
			}
			catch (ServerException ex)
			{
				status = ex.Status;
				text = J.O(null, "type", "custom", "errorno", ex.ErrorNo, "description", ex.Message, "erroraction", ex.Action).ToString(Formatting.None);
			}
			catch (Exception ex)
			{
				status = 500;
				text = J.O(null, "type", "internal", "errorno", -1, "description", ex.Message).ToString(Formatting.None);
			}
			Console.WriteLine("{0} {1} {2} -> {3} ({4} bytes)", DateTime.Now.ToString("HH:mm:ss"), ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, status, text.Length);
			try
			{
				byte[] bytes = new UTF8Encoding(false).GetBytes(text);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.OutputStream.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine("cannot answer: " + ex.Message);
			}
		}

		private static Req Parse(HttpListenerRequest r)
		{
			Req req = new Req();
			req.Method = r.HttpMethod.ToUpperInvariant();
			req.Path = Uri.UnescapeDataString(r.Url.AbsolutePath).Trim('/');
			req.Seg = req.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			req.Query = HttpUtility.ParseQueryString(r.Url.Query);
			if (r.HasEntityBody)
			{
				Stream body = r.InputStream;
				if (string.Equals(r.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
				{
					body = new GZipStream(body, CompressionMode.Decompress);
				}
				string json;
				using (StreamReader sr = new StreamReader(body, Encoding.UTF8))
				{
					json = sr.ReadToEnd();
				}
				if (!string.IsNullOrWhiteSpace(json))
				{
					try
					{
						req.Body = JToken.Parse(json) as JObject;
					}
					catch (JsonException)
					{
						throw new ServerException(400, 3, "request body is no JSON object");
					}
				}
			}
			return req;
		}

		private static JToken Route(Req req)
		{
			string first = req.Seg.Length > 0 ? req.Seg[0].ToLowerInvariant() : string.Empty;

			// paths without a session
			if (first == "discovery")
			{
				return J.O(null, "servers", J.A(new[] { OwnAddress }));
			}
			if (req.Path.Equals("session/new", StringComparison.OrdinalIgnoreCase))
			{
				return NewSession(req);
			}
			if (req.Path.Equals("capture/sessions", StringComparison.OrdinalIgnoreCase))
			{
				return CaptureSessions(req);
			}
			if (first == "pages")
			{
				return Media.Page(req);
			}
			if (req.Path.Equals("TormeraShare/DistributionServlet", StringComparison.OrdinalIgnoreCase))
			{
				return ShareIds(req);
			}
			// Dialog API: /{apiversion}/{session}/dialog/{calltype}
			if (req.Seg.Length == 4 && Catalogue.Eq(req.Seg[2], "dialog"))
			{
				req.Session = SessionOf(req.Seg[1]);
				return Dialog.Answer(req, req.Seg[3].ToLowerInvariant());
			}

			req.Session = SessionOf(req.Query["session"]);
			if (first == "events")
			{
				// the long poll must not hold the session
				return Events(req);
			}
			// one request of a session at a time: the handlers change the session's lists
			lock (req.Session)
			{
				return SessionRoute(req, first);
			}
		}

		private static JToken SessionRoute(Req req, string first)
		{
			switch (first)
			{
				case "session": return SessionCall(req);
				case "broadcast": return Broadcast.Answer(req);
				case "broadcaststream": return Broadcast.StreamCall(req);
				case "broadcastepisode": return Broadcast.EpisodeCall(req);
				case "dashboard": return Media.Dashboard(req);
				case "media":
					if (req.Seg.Length > 1 && Catalogue.Eq(req.Seg[1], "tracksearch")) return Media.TrackSearch(req);
					if (req.Seg.Length > 1 && Catalogue.Eq(req.Seg[1], "localtracks")) return Media.LocalTracks(req);
					return Media.Music(req);
				case "favorites": return Media.Favorites(req);
				case "wishlist": return Wishes.Answer(req);
				case "search": return Media.ClientSearchResults(req);
				case "staticinfo": return Media.StaticInfo(req);
				case "templist": return Media.Templist(req);
				case "facebook": return Facebook(req);
				case "log":
					// log/log {path, body} and log/log2es {index, payload}: acknowledged with what was logged
					return J.O(null, "ok", true, "logged", req.P("path") ?? req.P("index"), "session", req.Session.Id);
				case "fingerprint": return Media.Fingerprint(req);
			}
			throw new ServerException(404, 404, "unknown path: /" + req.Path);
		}

		#region sessions

		private static Session SessionOf(string id)
		{
			lock (sessions)
			{
				Session s;
				if (string.IsNullOrEmpty(id) || !sessions.TryGetValue(id, out s))
				{
					// The client starts a rediscovery (new session) on this action.
					throw new ServerException(401, 2, "no such session: " + id, "rediscovery");
				}
				return s;
			}
		}

		public static List<Session> AllSessions()
		{
			lock (sessions)
			{
				return sessions.Values.ToList();
			}
		}

		/// <summary>Sign-in stand-in: a non-empty user name and password open a session; anything else is refused.</summary>
		private static JToken NewSession(Req req)
		{
			string user = req.P("username");
			string password = req.P("password");
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
			{
				throw new ServerException(401, 1, "user name and password are required");
			}
			Session s = new Session("S" + Interlocked.Increment(ref sessionCounter) + "-" + Guid.NewGuid().ToString("N").Substring(0, 12), user, Cat);
			lock (sessions)
			{
				sessions[s.Id] = s;
			}
			// The server asks the new client which wished tracks its own collection already holds.
			var wished = Cat.wishlists.SelectMany(w => w.wishes).Where(w => w.kind == "track").Select(w => Cat.Track(w.uid)).Where(t => t != null);
			s.Queue(J.O("jData.events.GetMultipleLocalTracks", "functionality", "media",
				"trackQueries", J.A(wished.Select(t => (JToken)J.O("jData.media.MediaAPITrackQuery", "artist", Cat.Artist(t.artist)?.name, "title", t.title)))));
			return J.O(null, "session", s.Id, "forcelogout", false);
		}

		private static JToken SessionCall(Req req)
		{
			string call = req.Seg.Length > 1 ? req.Seg[1].ToLowerInvariant() : string.Empty;
			switch (call)
			{
				case "close":
					lock (sessions)
					{
						sessions.Remove(req.Session.Id);
					}
					return J.O(null, "ok", true);
				case "capabilities":
					req.Session.CanSearch = req.B("tracksearch", false);
					req.Session.SearchSources = req.L("sources");
					return J.O(null, "ok", true, "tracksearch", req.Session.CanSearch, "sources", J.A(req.Session.SearchSources));
				case "skin":
					return J.O(null, "ok", true, "iconset", req.P("iconset"));
			}
			throw new ServerException(404, 404, "unknown session call: " + call);
		}

		#endregion

		/// <summary>Long poll: the session's queued events as a jData.events.EventList.</summary>
		private static JToken Events(Req req)
		{
			List<JObject> list = req.Session.Poll(req.I("timeout", 20));
			return J.O("jData.events.EventList", "events", J.A(list));
		}

		/// <summary>capture/sessions: the capture disclaimer, methods and sites; "method" or "group" narrow the sites.</summary>
		private static JToken CaptureSessions(Req req)
		{
			JObject c = (JObject)Cat.capture.DeepClone();
			string method = req.P("method"), group = req.P("group");
			if (c["sites"] is JArray sites)
			{
				c["sites"] = new JArray(sites.OfType<JObject>().Where(x =>
					(string.IsNullOrEmpty(method) || Catalogue.Eq((string)x["method"], method))
					&& (string.IsNullOrEmpty(group) || Catalogue.Eq((string)x["groupName"], group))).Cast<object>().ToArray());
			}
			return c;
		}

		/// <summary>The share distribution servlet: "assign" gives every share id of the list a server id for this client (uuid).</summary>
		private static JToken ShareIds(Req req)
		{
			if (!Catalogue.Eq(req.P("command"), "assign"))
			{
				throw new ServerException(400, 400, "unknown command: " + req.P("command"));
			}
			List<string> ids = req.L("shareids");
			if (ids.Count == 0)
			{
				throw new ServerException(400, 401, "no share ids given");
			}
			string client = (req.P("uuid") ?? "anonymous").Trim();
			return J.O(null, "purpose", req.P("purpose"), "shareversion", req.P("shareversion"),
				"assigned", new JObject(ids.Select(id => new JProperty(id, client + "-" + id))));
		}

		/// <summary>Facebook sign-in stand-in: any non-empty access token maps to an account named after it.</summary>
		private static JToken Facebook(Req req)
		{
			string call = req.Seg.Length > 1 ? req.Seg[1].ToLowerInvariant() : string.Empty;
			if (call == "disconnect")
			{
				return J.O(null, "ok", true);
			}
			if (call == "updateaccount")
			{
				string token = req.P("accesstoken");
				if (string.IsNullOrEmpty(token))
				{
					throw new ServerException(400, 5, "invalid access token");
				}
				string user = "fb_" + Math.Abs(token.GetHashCode() % 100000);
				return J.O(null, "username", user, "password", Guid.NewGuid().ToString("N").Substring(0, 10), "fbusername", user);
			}
			throw new ServerException(404, 404, "unknown facebook call: " + call);
		}
	}
}
