using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Browsing of the broadcast resources (radio, podcasts, TV): every view the server hands out
	/// for a resource is asked for by navigation URL; home, search, refresh (the view last shown
	/// for the resource in this session) and back are paths of the resource. Also favourites, pins,
	/// the recently played stations and pausing a resource's live events.
	/// Paths: broadcast/{resource}/home|search|refresh|back|favorite|pin|unpin|pause|resume|lru.
	/// </summary>
	public class BroadcastAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "broadcast";

		public enum eRequestType
		{
			navigateRequest,
			homeRequest,
			searchRequest,
			refreshRequest,
			backRequest,
			actionRequest
		}

		public eRequestType RequestType { get; protected set; } = eRequestType.actionRequest;

		/// <summary>
		/// The resource (radio, podcast, tvtab ...) the request is for.
		/// </summary>
		public string Resource { get; protected set; }

		protected BroadcastAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		protected BroadcastAPI(TormeraServerBaseAPI apiBase, eRequestType requestType, string resource) : base(apiBase)
		{
			RequestType = requestType;
			Resource = resource;
		}

		protected static string resourcePath(string resource)
		{
			return "broadcast/" + resource + "/";
		}

		protected static NameValueCollection withResource(NameValueCollection parameters, string resource)
		{
			NameValueCollection p = HttpUtility.ParseQueryString(string.Empty);
			if (parameters != null)
				p.Add(parameters);
			if (!string.IsNullOrEmpty(resource) && p["resource"] == null)
				p.Add("resource", resource);
			return p;
		}

		#region navigation

		/// <summary>
		/// Opens a view handed out by the server (its navigation URL); an empty URL asks for the
		/// current view again with the given parameters (e.g. changed filters).
		/// </summary>
		public static BroadcastAPI navigate(string resource, string navigationUrl, string basePath, NameValueCollection parameters)
		{
			string path = string.IsNullOrEmpty(basePath) ? resourcePath(resource) + "current" : basePath;
			return new BroadcastAPI(GET(Functionality, path, navigationUrl, withResource(parameters, resource)), eRequestType.navigateRequest, resource);
		}

		public static BroadcastAPI navigateHome(string resource, NameValueCollection parameters)
		{
			return new BroadcastAPI(GET(Functionality, resourcePath(resource) + "home", withResource(parameters, resource)), eRequestType.homeRequest, resource);
		}

		public static BroadcastAPI search(string resource, string query, NameValueCollection parameters)
		{
			NameValueCollection p = withResource(parameters, resource);
			p.Set("query", query ?? string.Empty);
			return new BroadcastAPI(GET(Functionality, resourcePath(resource) + "search", p), eRequestType.searchRequest, resource);
		}

		public static BroadcastAPI refresh(string resource, NameValueCollection parameters)
		{
			return new BroadcastAPI(GET(Functionality, resourcePath(resource) + "refresh", withResource(parameters, resource)), eRequestType.refreshRequest, resource);
		}

		public static BroadcastAPI navigateBack(string resource, NameValueCollection parameters)
		{
			return new BroadcastAPI(GET(Functionality, resourcePath(resource) + "back", withResource(parameters, resource)), eRequestType.backRequest, resource);
		}

		#endregion

		#region actions

		/// <summary>
		/// Marks items of the resource as favourite or not; the request is made at once.
		/// </summary>
		public static bool setFavoriteStatus(ResourceType resourceType, List<int> itemIds, bool isFavorite)
		{
			string resource = getResourceString(resourceType);
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "resource", resource },
				{ "items", itemIds ?? new List<int>() },
				{ "favorite", isFavorite }
			};
			BroadcastAPI api = new BroadcastAPI(POST(Functionality, resourcePath(resource) + "favorite", body, false), eRequestType.actionRequest, resource);
			api.Request();
			return api.Error == null;
		}

		/// <summary>
		/// Adds the station to the recently played list (the parameters carry the view filters).
		/// </summary>
		public static BroadcastAPI AddStationLRU(string streamUID, NameValueCollection parameters)
		{
			NameValueCollection p = withResource(parameters, "radio");
			p.Set("stream", streamUID);
			return new BroadcastAPI(POST_WithNameValueCollection(Functionality, resourcePath(p["resource"]) + "lru", p), eRequestType.actionRequest, p["resource"]);
		}

		/// <summary>
		/// Pins an item to the pin bar; a null item pins the current view.
		/// </summary>
		public static BroadcastAPI PinItem(object itemId, NameValueCollection parameters)
		{
			return pinAction("pin", itemId, parameters);
		}

		public static BroadcastAPI UnPinItem(object itemId, NameValueCollection parameters)
		{
			return pinAction("unpin", itemId, parameters);
		}

		private static BroadcastAPI pinAction(string action, object itemId, NameValueCollection parameters)
		{
			NameValueCollection p = withResource(parameters, "radio");
			if (itemId != null)
				p.Set("item", itemId.ToString());
			return new BroadcastAPI(POST_WithNameValueCollection(Functionality, resourcePath(p["resource"]) + action, p), eRequestType.actionRequest, p["resource"]);
		}

		/// <summary>
		/// Stops the live events of a resource while it is not shown.
		/// </summary>
		public static BroadcastAPI PauseResouce(string resourceName)
		{
			return new BroadcastAPI(POST(Functionality, resourcePath(resourceName) + "pause", new Dictionary<string, object> { { "resource", resourceName } }, false), eRequestType.actionRequest, resourceName);
		}

		public static BroadcastAPI ResumeResouce(string resourceName)
		{
			return new BroadcastAPI(POST(Functionality, resourcePath(resourceName) + "resume", new Dictionary<string, object> { { "resource", resourceName } }, false), eRequestType.actionRequest, resourceName);
		}

		#endregion

		public override string ToString()
		{
			return RequestType + " " + base.ToString();
		}
	}
}
