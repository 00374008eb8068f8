using System.Collections.Generic;
using System.Linq;
using System.Web;
using ManagedInterfaces;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Wishlist conversions between the server's media type texts and MediaTypes.
	/// </summary>
	public class WishlistAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "wishlist";

		protected WishlistAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// Resource of the list of the user's wishlists (jData.wishlist.Wishlist items).
		/// </summary>
		public const string WishlistsResource = "wishlists";
		/// <summary>
		/// Resource of the wishes of the open wishlist (jData.wishlist.Artist/Album/Compilation/Track
		/// items and the ResultingTrack items found for them).
		/// </summary>
		public const string WishesResource = "wishes";

		private static object request(TormeraServerBaseAPI apiBase, out bool ok)
		{
			WishlistAPI api = new WishlistAPI(apiBase);
			api.Request();
			ok = api.Error == null;
			return api.Response;
		}

		/// <summary>
		/// Functionality of the wishlist views (the server serves them like the broadcast views).
		/// </summary>
		public const string ViewsFunctionality = "broadcast";

		/// <summary>
		/// The user's wishlists (the view of WishlistsResource); later changes arrive as list events
		/// of that resource.
		/// </summary>
		public static jData.ListView getWishlists()
		{
			bool ok;
			return request(GET(ViewsFunctionality, "broadcast/" + WishlistsResource + "/home", null), out ok) as jData.ListView;
		}

		/// <summary>
		/// The wishes of a wishlist; later changes arrive as list events of WishesResource.
		/// </summary>
		public static jData.ListView getWishes(string wishlistUID)
		{
			var query = HttpUtility.ParseQueryString(string.Empty);
			query.Add("wishlist", wishlistUID);
			bool ok;
			return request(GET(ViewsFunctionality, "broadcast/" + WishesResource + "/home", query), out ok) as jData.ListView;
		}

		/// <summary>
		/// Adds wishes, each given by kind ("artist", "album", "compilation", "track"), uid (empty when
		/// unknown), artist and title.
		/// </summary>
		public static bool addWishes(string wishlistUID, IEnumerable<Dictionary<string, object>> wishes)
		{
			bool ok;
			request(POST(Functionality, "wishlist/" + wishlistUID + "/wishes/add", new Dictionary<string, object> { { "wishes", wishes.ToList() } }, false), out ok);
			return ok;
		}

		/// <summary>
		/// Removes wishes by their list item ids.
		/// </summary>
		public static bool removeWishes(string wishlistUID, IEnumerable<int> itemIDs)
		{
			bool ok;
			request(POST(Functionality, "wishlist/" + wishlistUID + "/wishes/remove", new Dictionary<string, object> { { "itemIDs", itemIDs.ToList() } }, false), out ok);
			return ok;
		}

		/// <summary>
		/// Starts the fulfillment of the wishlist on this client with the given job.
		/// </summary>
		public static bool startFulfillment(string wishlistUID, string clientUID, Dictionary<string, object> fulfillmentJob)
		{
			bool ok;
			request(POST(Functionality, "wishlist/" + wishlistUID + "/fulfillment/start",
				new Dictionary<string, object> { { "clientUID", clientUID }, { "fulfillmentJob", fulfillmentJob } }, false), out ok);
			return ok;
		}

		/// <summary>
		/// Stops the fulfillment on this client; finishRecordingsFirst lets running recordings end.
		/// </summary>
		public static bool stopFulfillment(string wishlistUID, string clientUID, bool finishRecordingsFirst)
		{
			bool ok;
			request(POST(Functionality, "wishlist/" + wishlistUID + "/fulfillment/stop",
				new Dictionary<string, object> { { "clientUID", clientUID }, { "finishRecordingsFirst", finishRecordingsFirst } }, false), out ok);
			return ok;
		}

		/// <summary>
		/// The server's "av" text: audio, video, karaoke, tvseries (unknown texts are audio).
		/// </summary>
		public static MediaTypes getMediaTypeFromText(string text)
		{
			switch ((text ?? string.Empty).Trim().ToLowerInvariant())
			{
				case "video":
				case "v":
					return MediaTypes.Video;
				case "karaoke":
				case "k":
					return MediaTypes.Karaoke;
				case "tvseries":
				case "tv":
					return MediaTypes.TVSeries;
				default:
					return MediaTypes.Audio;
			}
		}

		public static string getTextFromMediaType(MediaTypes mediaType)
		{
			switch (mediaType)
			{
				case MediaTypes.Video: return "video";
				case MediaTypes.Karaoke: return "karaoke";
				case MediaTypes.TVSeries: return "tvseries";
				default: return "audio";
			}
		}
	}
}
