using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ManagedInterfaces;
using IxroVex.Utils;

namespace IxroVex.TormeraSessions
{
	/// <summary>
	/// A server account (user name and password) that a session is opened for. The anonymous
	/// account is the one made from the installation's UUID.
	/// </summary>
	public class TormeraLoginAccount : ITormeraLoginAccount
	{
		public string Username { get; protected set; } = string.Empty;

		public string Password { get; protected set; } = string.Empty;

		public bool IsAnonymous { get; protected set; }

		/// <summary>
		/// False for accounts of other providers (Facebook).
		/// </summary>
		public bool IsTormeraAccount { get; protected set; } = true;

		/// <summary>
		/// Basic authentication header value for the embedded browser's storage of this account.
		/// </summary>
		public string AuthenticationHeader4MozillaStorage { get; protected set; } = string.Empty;

		public TormeraLoginAccount()
		{
			IsAnonymous = true;
		}

		public TormeraLoginAccount(string username, string password)
			: this(username, password, false, null)
		{
		}

		public TormeraLoginAccount(string username, string password, bool isAnonymous, ICommonConfig commonConfig)
		{
			Username = username ?? string.Empty;
			Password = password ?? string.Empty;
			IsAnonymous = isAnonymous;
			AuthenticationHeader4MozillaStorage = TormeraViewsSignature.createAuthHeader(Username, Password);
		}

		/// <summary>
		/// Adds the sign-in data of this account to the body of session/new.
		/// </summary>
		public virtual void addToSessionNewParams(Dictionary<string, object> parameters)
		{
			parameters["auth_type"] = IsAnonymous ? "anonymous" : "tormera";
			parameters["username"] = Username;
			parameters["password"] = Password;
		}

		/// <summary>
		/// The password of the anonymous account: the SHA-1 of the UUID, as lower-case hex. A value
		/// that already is such a hash is returned unchanged.
		/// </summary>
		public static string getHashForUUID(string uuid)
		{
			if (string.IsNullOrEmpty(uuid))
				return string.Empty;
			if (uuid.Length == 40 && isLowerHex(uuid))
				return uuid;
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(uuid));
				StringBuilder sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		private static bool isLowerHex(string s)
		{
			foreach (char c in s)
			{
				if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')))
					return false;
			}
			return true;
		}

		public override string ToString()
		{
			return IsAnonymous ? "anonymous(" + Username + ")" : Username;
		}
	}
}
