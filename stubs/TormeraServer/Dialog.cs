// Part of the Tormera server stand-in (see Program.cs): the Dialog API server ({version}/{session}/dialog/
// clientinfo | getaction | restrictedfeature). It answers with its update/buy-now/dialog blocks: an update when the
// posted client version is below the catalogue's. It never reports a purchase: the buy-now button stays in the
// unpaid state (buy to unlock), whatever the client sends.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TormeraServer
{
	public static class Dialog
	{
		/// <summary>EnumBuyNowButtonStateType.BUY_BUTTON_TYPE_CLOSE: demo, buy to unlock the full product.</summary>
		private const int BuyNowUnpaid = 1;

		public static JToken Answer(Req req, string callType)
		{
			switch (callType)
			{
				case "clientinfo":
					return UpdateBlock(req, null);
				case "restrictedfeature":
					return UpdateBlock(req, req.P("featurename") ?? req.P("feature"));
				case "getaction":
					return Action(req);
			}
			throw new ServerException(404, 404, "unknown dialog call: " + callType);
		}

		private static JObject DialogDescription(string title, string url)
		{
			// CDialogDescription: General (content = page address, title), Size, Pos
			return J.O(null, "General", J.O(null, "content", url, "title", title, "modal", false, "frameless", false),
				"Size", J.O(null, "width", 600, "height", 400), "Pos", J.O(null, "x", -1, "y", -1), "Actions", new JArray());
		}

		/// <summary>A web panel inside the program: the dialog description plus InAppPage (its height and the actions its page links to).</summary>
		private static JObject PanelDescription(string title, string url, string source, params string[] actionUids)
		{
			JObject d = DialogDescription(title, url);
			d["InAppPage"] = J.O(null, "height", 60, "Actions", J.A(actionUids.Select(uid =>
				(JToken)J.O(null, "caption", uid, "Next_ActionID", J.O(null, "source", source, "uid", uid, "closeDlgOnClick", false)))));
			return d;
		}

		/// <summary>The blocks for the client: the catalogue's update if the client is older, buy-now unpaid, context menu and web panels.</summary>
		private static JObject UpdateBlock(Req req, string restrictedFeature)
		{
			string baseUrl = "http://" + Program.OwnAddress + "/web/";
			string tooltip = restrictedFeature == null ? "Unlock all features" : "The feature \"" + restrictedFeature + "\" needs the full version";
			CatUpdate update = Program.Cat.update;
			Version posted;
			bool older = Version.TryParse(req.P("clientVersion") ?? (string)req.Body?["ClientInfo"]?["clientVersion"], out posted) && posted < Version.Parse(update.version);
			return J.O(null,
				"Update", J.O(null, "UpdateButtonState", older ? update.state : 0, "UpdateButtonText", older ? "Update to " + update.version : "", "UpdateButtonTooltip", "",
					"DialogDescription", older ? DialogDescription("Update", baseUrl + "update?version=" + update.version) : null),
				"Buynow", J.O(null, "BuynowButtonState", BuyNowUnpaid, "BuynowAtStartup", 0, "BuynowAtEnd", 0,
					"BuynowButtonText", "Buy now", "BuynowButtonTooltip", tooltip,
					"DialogDescription", DialogDescription("Full version", baseUrl + "buynow" + (restrictedFeature == null ? "" : "?feature=" + Uri.EscapeDataString(restrictedFeature)))),
				"AdditionalDlg", J.O(null, "AdditionalDlg", 0, "DialogDescription", null),
				"ContextMenu", J.A(new[] {
					(JToken)J.O(null, "MenuText1", "Top charts", "ActionID", J.O(null, "source", "contextmenu", "uid", "charts", "closeDlgOnClick", true), "IsBold", false),
					(JToken)J.O(null, "MenuText1", "Rock radio", "ActionID", J.O(null, "source", "contextmenu", "uid", "radio-rock", "closeDlgOnClick", true), "IsBold", true) }),
				"FooterInfo", J.O(null, "DialogDescription", PanelDescription("Footer", baseUrl + "footer", "footer", "charts", "radio-rock")),
				"AppAdInfo", null,
				"DashboardInfo", J.O(null, "DialogDescription", PanelDescription("Dashboard", baseUrl + "dashboard", "dashboard", "ar-queen", "radio-pop")),
				"MusicZoomInfo", null);
		}

		/// <summary>What an action id stands for: radio genres navigate, artists/tracks/compilations open the music search, web pages open.</summary>
		private static JObject Action(Req req)
		{
			string uid = ((string)req.Body?["ActionID"]?["uid"] ?? string.Empty).Trim();
			Catalogue cat = Program.Cat;
			JObject actionId = J.O(null, "source", (string)req.Body?["ActionID"]?["source"], "uid", uid, "closeDlgOnClick", true);
			if (uid.StartsWith("radio-", StringComparison.OrdinalIgnoreCase))
			{
				CatGenre g = cat.genres.FirstOrDefault(x => Catalogue.Eq(x.name, uid.Substring(6)) || Catalogue.Eq(x.uid, uid.Substring(6)));
				if (g != null)
				{
					return J.O(null, "type", 5, "ActionID", actionId, "BroadcastNavigation",
						J.O(null, "NavigationURL", "/broadcast/radio/genre/" + g.uid, "NavigationTargetType", "genre", "NavigationTargetArea", "Radio"));
				}
			}
			CatArtist a = cat.Artist(uid);
			if (a != null)
			{
				return J.O(null, "type", 6, "ActionID", actionId, "MusicSearchArtist",
					J.O(null, "OpenTab", "MusicSearchSearch", "ArtistUID", a.uid, "ArtistName", a.name));
			}
			CatTrack t = cat.Track(uid);
			if (t != null)
			{
				return J.O(null, "type", 7, "ActionID", actionId, "MusicSearchArtistTrack",
					J.O(null, "OpenTab", "MusicSearchSearch", "ArtistTrackUID", t.uid, "ArtistUID", t.artist, "ArtistName", cat.Artist(t.artist)?.name, "TrackName", t.title));
			}
			CatCompilation c = cat.Compilation(uid);
			if (c != null || Catalogue.Eq(uid, "charts"))
			{
				c = c ?? cat.compilations.First(x => x.chart);
				return J.O(null, "type", 8, "ActionID", actionId, "MusicSearchCompilation",
					J.O(null, "OpenTab", "MusicSearchTopSongs", "CompilationUID", c.uid, "CompilationName", c.name));
			}
			if (uid.StartsWith("web-", StringComparison.OrdinalIgnoreCase))
			{
				return J.O(null, "type", 2, "ActionID", actionId, "targetUrl", "http://" + Program.OwnAddress + "/web/" + uid.Substring(4));
			}
			return J.O(null, "type", 0, "ActionID", actionId);
		}
	}
}
