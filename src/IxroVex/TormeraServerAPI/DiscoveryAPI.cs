using System;
using System.Collections;
using System.Collections.Generic;
using ManagedInterfaces;
using ManagedConfig;
using BelsaTra.Utils;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Finds the servers to open a session on. The discovery address comes from the settings
	/// (CommonConfig); the discovery answer lists the servers to try, best first. When discovery
	/// does not answer, the configured address itself is the only server tried.
	/// </summary>
	public class DiscoveryAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "discovery";

		private static ITormeraConfig tormeraConfig;
		private static ITormeraLoginAccountProvider loginAccountProvider;

		protected DiscoveryAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		public override bool UseSessionId => false;

		protected override void HandleError(Uri requestUrl)
		{
			// discovery itself never starts a rediscovery
		}

		public static void Initialize(ITormeraConfig config, ITormeraLoginAccountProvider accountProvider)
		{
			tormeraConfig = config;
			loginAccountProvider = accountProvider;
		}

		/// <summary>
		/// The provider of the account that sessions are opened for (the kernel's login).
		/// </summary>
		public static ITormeraLoginAccountProvider LoginAccountProvider => loginAccountProvider;

		/// <summary>
		/// The discovery server address from the settings (host or host:port).
		/// </summary>
		public static string GetConfiguredServer()
		{
			string address = null;
			try
			{
				address = CommonConfig.Instance.TormeraServerAddress;
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "DiscoveryAPI: cannot read server address: " + ex.Message);
			}
			if (string.IsNullOrWhiteSpace(address))
				return null;
			address = address.Trim();
			// a full URL in the setting is accepted too
			Uri uri;
			if (Uri.TryCreate(address, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				address = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
			}
			return address.TrimEnd('/');
		}

		/// <summary>
		/// Asks the configured server which servers to use. Always returns a list (maybe empty).
		/// </summary>
		public static List<string> DiscoverServers()
		{
			List<string> servers = new List<string>();
			string configured = GetConfiguredServer();
			if (string.IsNullOrEmpty(configured))
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "DiscoveryAPI: no server address set");
				return servers;
			}

			System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(string.Empty);
			query.Add("clientversion", TormeraInfo.Instance.AppVersion);
			DiscoveryAPI api = new DiscoveryAPI(GET(Functionality, "discovery"));
			Uri url = new SessionData(configured, null).PrepareRequest(Functionality, "discovery", null, query, true, false).Uri;
			api.Request(url);

			IList list = null;
			Dictionary<string, object> dict = api.Response as Dictionary<string, object>;
			if (dict != null)
			{
				object value;
				if (dict.TryGetValue("servers", out value))
					list = value as IList;
			}
			else
			{
				list = api.Response as IList;
			}

			if (list != null)
			{
				foreach (object o in list)
				{
					string s = o as string;
					if (s == null && o is Dictionary<string, object>)
					{
						object host;
						if (((Dictionary<string, object>)o).TryGetValue("host", out host))
							s = host as string;
					}
					if (!string.IsNullOrWhiteSpace(s) && !servers.Contains(s.Trim()))
						servers.Add(s.Trim());
				}
			}

			if (servers.Count == 0)
			{
				// no discovery answer: try the configured server itself
				servers.Add(configured);
			}
			return servers;
		}
	}
}
