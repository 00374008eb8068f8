/*
 * Sends a Facebook access token so the server links it with an account, and turns the reply into
 * an UpdateAccountResponse. An error number picks the failure type; a dictionary reply supplies
 * the account's username, password and Facebook name. disconnectAccount removes the link and
 * reports only whether the server returned no error.
 */
using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Links a Facebook sign-in to a server account (facebook/updateaccount) and removes the link
	/// (facebook/disconnect). The server reports the outcome by error number.
	/// </summary>
	public class FacebookAPI : TormeraServerBaseAPI
	{
		public const string Functionality = "facebook";

		protected FacebookAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{
		}

		public enum UpdateAccountResponseType
		{
			Success,
			TokenExpired,
			InvalidToken,
			/// <summary>server error 6</summary>
			FbUidAssignedToExistingAccount,
			/// <summary>server error 15</summary>
			FbEmailUsedInExistingAccount,
			UnexpectedError
		}

		/// <summary>
		/// Every field starts as UnexpectedError or an empty string, so the caller never sees null
		/// text, whichever path updateAccount leaves by.
		/// </summary>
		public class UpdateAccountResponse
		{
			public UpdateAccountResponseType type = UpdateAccountResponseType.UnexpectedError;
			public string tormeraUsername = string.Empty;
			public string password = string.Empty;
			public string fbUsername = string.Empty;
		}

		public static UpdateAccountResponse updateAccount(string fbAccessToken, bool forceRemapExistingAccount)
		{
			UpdateAccountResponse result = new UpdateAccountResponse();
			Dictionary<string, object> body = new Dictionary<string, object>
			{
				{ "accesstoken", fbAccessToken },
				{ "forceremap", forceRemapExistingAccount }
			};
			FacebookAPI api = new FacebookAPI(POST(Functionality, "facebook/updateaccount", body, false));
			api.Request();
			if (api.Error != null)
			{
				// Numbers 4, 5, 6 and 15 map to their own types; any other number, for example 7,
				// gives UnexpectedError.
				switch (api.Error.ErrorNumber)
				{
					case 4: result.type = UpdateAccountResponseType.TokenExpired; break;
					case 5: result.type = UpdateAccountResponseType.InvalidToken; break;
					case 6: result.type = UpdateAccountResponseType.FbUidAssignedToExistingAccount; break;
					case 15: result.type = UpdateAccountResponseType.FbEmailUsedInExistingAccount; break;
					default: result.type = UpdateAccountResponseType.UnexpectedError; break;
				}
				// On error the only other field filled is the username of the colliding account
				// the server names, empty when it names none; password and fbUsername stay empty.
				result.tormeraUsername = api.Error.CollisionAccountUsername ?? string.Empty;
				return result;
			}
			Dictionary<string, object> dict = api.Response as Dictionary<string, object>;
			// A reply that is not a dictionary keeps UnexpectedError with all strings empty, even
			// though no error was reported.
			if (dict == null)
				return result;
			result.type = UpdateAccountResponseType.Success;
			result.tormeraUsername = value(dict, "username");
			result.password = value(dict, "password");
			result.fbUsername = value(dict, "fbusername");
			return result;
		}

		public static bool disconnectAccount()
		{
			FacebookAPI api = new FacebookAPI(POST(Functionality, "facebook/disconnect", null, false));
			api.Request();
			return api.Error == null;
		}

		private static string value(Dictionary<string, object> dict, string key)
		{
			object v;
			// A missing key or a null value gives an empty string; anything else gives its
			// ToString text, so a numeric value comes back as its digits.
			return dict.TryGetValue(key, out v) && v != null ? v.ToString() : string.Empty;
		}
	}
}
