using System;
using System.Collections.Generic;
using System.Linq;
using fastJSON;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Session calls: opening a session on a discovered server (session/new), closing it, and
	/// telling the server what this client can do (track search sources, skin colours).
	/// </summary>
	public class SessionAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "session";

		protected SessionAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		/// <summary>
		/// Session calls never start a rediscovery themselves: the session code walks the server
		/// list on its own.
		/// </summary>
		protected override void HandleError(Uri requestUrl)
		{
		}

		/// <summary>
		/// Outcome of asking a server for a new session.
		/// </summary>
		public enum InitSessionResponseType
		{
			OK,
			AuthenticationFailure,
			ConnectionFailure,
			UnexpectedError
		}

		/// <summary>
		/// The answer of session/new: the outcome and, when OK, the session on that server.
		/// </summary>
		public class InitSessionResponse
		{
			public InitSessionResponseType type = InitSessionResponseType.UnexpectedError;
			public SessionData session;
			/// <summary>
			/// Set when the server signed this account out of another place (forced logout).
			/// </summary>
			public bool forceLogout;
			public string description = string.Empty;
		}

		/// <summary>
		/// Colours and icon set of the current skin, so server-made content matches it.
		/// </summary>
		public class SkinData
		{
			public string iconset { get; set; }
			public string background_bottom_color { get; set; }
			public string background_top_color { get; set; }
			public string foreground_color { get; set; }
			public string scrollbar_arrow_color { get; set; }
			public string scrollbar_base_color { get; set; }
			public string captcha_background_color { get; set; }
			public string captcha_foreground_color { get; set; }
			public string embedded_web_theme { get; set; }
		}

		/// <summary>
		/// Opens a session for the account on the given server. Blocking: call off the UI thread.
		/// </summary>
		public static InitSessionResponse initSession(string server, ITormeraLoginAccount account, string previousSessionId, bool? keepData = null)
		{
			InitSessionResponse result = new InitSessionResponse();
			if (string.IsNullOrEmpty(server))
			{
				result.type = InitSessionResponseType.ConnectionFailure;
				return result;
			}

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			TormeraSessions.TormeraLoginAccount tormeraAccount = account as TormeraSessions.TormeraLoginAccount;
			if (tormeraAccount != null)
			{
				tormeraAccount.addToSessionNewParams(parameters);
			}
			else if (account != null)
			{
				parameters["auth_type"] = "tormera";
				parameters["username"] = account.Username;
				parameters["password"] = account.Password;
			}
			parameters["clientversion"] = TormeraInfo.Instance.AppVersion;
			parameters["uuid"] = TormeraInfo.Instance.GetUUID();
			parameters["language"] = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			if (!string.IsNullOrEmpty(previousSessionId))
			{
				parameters["previoussession"] = previousSessionId;
			}
			if (keepData.HasValue)
			{
				// on a change of account: whether the data of the previous session moves over
				parameters["keepdata"] = keepData.Value;
			}

			SessionAPI api = new SessionAPI(POST(Functionality, "session/new", parameters, false));
			Uri url = new SessionData(server, null).PrepareRequest(Functionality, "session/new", null, null, true, false).Uri;
			api.Request(url);

			if (api.Error != null)
			{
				int status = (int)api.Error.HttpStatusCode;
				if (status == 401 || status == 403)
					result.type = InitSessionResponseType.AuthenticationFailure;
				else if (api.Error.Exception is System.Net.WebException && status >= 500)
					result.type = InitSessionResponseType.ConnectionFailure;
				else
					result.type = InitSessionResponseType.UnexpectedError;
				result.description = api.Error.Description;
				return result;
			}

			string sessionId = null;
			Dictionary<string, object> dict = api.Response as Dictionary<string, object>;
			if (dict != null)
			{
				object value;
				if (dict.TryGetValue("session", out value) || dict.TryGetValue("sessionid", out value) || dict.TryGetValue("sessionID", out value))
				{
					sessionId = value?.ToString();
				}
				if (dict.TryGetValue("forcelogout", out value) && value != null)
				{
					bool b;
					result.forceLogout = bool.TryParse(value.ToString(), out b) && b;
				}
			}
			else if (api.Response is string)
			{
				sessionId = (string)api.Response;
			}

			if (string.IsNullOrEmpty(sessionId))
			{
				result.type = InitSessionResponseType.UnexpectedError;
				return result;
			}

			result.type = InitSessionResponseType.OK;
			result.session = new SessionData(server, sessionId);
			return result;
		}

		/// <summary>
		/// Tells the server that the session ends. Errors are only logged.
		/// </summary>
		public static void closeSession()
		{
			if (GetCurrentSession() == null)
				return;
			new SessionAPI(POST(Functionality, "session/close", null, false)).Request();
		}

		/// <summary>
		/// Tells the server whether this client searches tracks itself and with which sources.
		/// </summary>
		public static object setTrackSearchCapabilities(bool canSearchTracks, List<string> sources)
		{
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "tracksearch", canSearchTracks },
				{ "sources", sources ?? new List<string>() }
			};
			return new SessionAPI(POST(Functionality, "session/capabilities", body, false)).Request();
		}

		/// <summary>
		/// Sends the colours of the current skin.
		/// </summary>
		public static object uploadSkinCapabilities(SkinData skinData)
		{
			if (skinData == null)
				return null;
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "iconset", skinData.iconset },
				{ "background_bottom_color", skinData.background_bottom_color },
				{ "background_top_color", skinData.background_top_color },
				{ "foreground_color", skinData.foreground_color },
				{ "scrollbar_arrow_color", skinData.scrollbar_arrow_color },
				{ "scrollbar_base_color", skinData.scrollbar_base_color },
				{ "captcha_background_color", skinData.captcha_background_color },
				{ "captcha_foreground_color", skinData.captcha_foreground_color },
				{ "embedded_web_theme", skinData.embedded_web_theme }
			};
			return new SessionAPI(POST(Functionality, "session/skin", body, false)).Request();
		}
	}
}
