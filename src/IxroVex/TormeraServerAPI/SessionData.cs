using System;
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// One server session: the server host (host or host:port, as discovery handed it out) and the
	/// session id the server gave for it. Builds the URLs of every request made in this session.
	/// </summary>
	public class SessionData
	{
		public SessionData(string host, string sessionId)
		{
			Host = host ?? "localhost";
			TormeraSessionID = sessionId;
		}

		/// <summary>
		/// Host as discovered, e.g. "127.0.0.1:8123" or "server.example".
		/// </summary>
		public string Host { get; private set; }

		public string TormeraSessionID { get; private set; }

		/// <summary>
		/// Name of the query parameter carrying the session id.
		/// </summary>
		public const string SessionParam = "session";

		/// <summary>
		/// Name of the query parameter carrying the API version.
		/// </summary>
		public const string ApiVersionParam = "apiversion";

		public UriBuilder CreateHttpBuilder()
		{
			return createBuilder(Uri.UriSchemeHttp);
		}

		public UriBuilder CreateSecureHttpBuilder()
		{
			return createBuilder(Uri.UriSchemeHttps);
		}

		private UriBuilder createBuilder(string scheme)
		{
			string host = Host;
			int port = -1;
			int colon = host.LastIndexOf(':');
			if (colon > 0 && host.IndexOf(']') < colon)
			{
				int p;
				if (int.TryParse(host.Substring(colon + 1), out p))
				{
					port = p;
					host = host.Substring(0, colon);
				}
			}
			UriBuilder builder = new UriBuilder(scheme, host);
			builder.Port = port;
			builder.Path = "/";
			return builder;
		}

		/// <summary>
		/// Builds the URL of one request. A navigation URL handed out by the server is a path from the
		/// server root (it holds a '/' and may carry its own query); a single segment is taken
		/// relative to the base path. The query gets the given parameters, then the API version and
		/// the session id unless the caller turns them off.
		/// </summary>
		public UriBuilder PrepareRequest(string functionality, string basePath, string navigationUrl, NameValueCollection queryParams,
			bool useApiVersion = true, bool useSessionId = true)
		{
			UriBuilder builder = TormeraServerBaseAPI.bTormeraServerEnableEncryption ? CreateSecureHttpBuilder() : CreateHttpBuilder();

			string path = (basePath ?? string.Empty).Trim();
			NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);

			if (!string.IsNullOrEmpty(navigationUrl))
			{
				string nav = navigationUrl.Trim();
				string navQuery = null;
				int q = nav.IndexOf('?');
				if (q >= 0)
				{
					navQuery = nav.Substring(q + 1);
					nav = nav.Substring(0, q);
				}
				// absolute URLs from the server keep only their path and query
				Uri absolute;
				if (Uri.TryCreate(nav, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
				{
					nav = absolute.AbsolutePath;
				}
				if (nav.Contains("/"))
				{
					path = nav;
				}
				else if (nav.Length > 0)
				{
					path = path.TrimEnd('/') + "/" + nav;
				}
				if (!string.IsNullOrEmpty(navQuery))
				{
					query.Add(HttpUtility.ParseQueryString(navQuery));
				}
			}

			if (queryParams != null)
			{
				foreach (string key in queryParams.AllKeys)
				{
					if (key == null)
						continue;
					string[] values = queryParams.GetValues(key);
					if (values == null)
						continue;
					query.Remove(key);
					foreach (string v in values)
					{
						query.Add(key, v);
					}
				}
			}

			if (useApiVersion && query[ApiVersionParam] == null)
			{
				query.Add(ApiVersionParam, TormeraServerBaseAPI.API_VERSION);
			}
			if (useSessionId && !string.IsNullOrEmpty(TormeraSessionID))
			{
				query.Set(SessionParam, TormeraSessionID);
			}

			builder.Path = "/" + path.TrimStart('/');
			builder.Query = query.ToString();
			return builder;
		}

		public override string ToString()
		{
			return "[" + Host + " session=" + TormeraSessionID + "]";
		}
	}
}
