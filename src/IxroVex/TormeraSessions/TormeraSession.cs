using System;
using System.Collections.Generic;
using ManagedInterfaces;
using IxroVex.TormeraServerAPI;
using BelsaTra.Utils;

namespace IxroVex.TormeraSessions
{
	/// <summary>
	/// Keeps the program's server session: opens one for the account in use on the first server
	/// of the discovery list that accepts it, opens a new one on account change or rediscovery,
	/// and closes it at exit.
	/// </summary>
	public class TormeraSession : TormeraSessionBase
	{
		public static TormeraSession Instance { get; } = new TormeraSession();

		private readonly object sessionLock = new object();
		private ITormeraConfig tormeraConfig;

		private TormeraSession()
		{
		}

		public void InitializeTormeraSessionInstance(ITormeraConfig config)
		{
			tormeraConfig = config;
			try
			{
				string anonymousUsername = config?.getCommonConfig()?.getAnonymousLoginUsername();
				if (!string.IsNullOrEmpty(anonymousUsername))
				{
					setDefaultAuthenticationData(anonymousUsername, TormeraLoginAccount.getHashForUUID(anonymousUsername));
				}
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraSession: cannot read anonymous account: " + ex.Message);
			}
		}

		/// <summary>
		/// Sets the account used when nobody is signed in.
		/// </summary>
		public void setDefaultAuthenticationData(string username, string password)
		{
			bool currentWasAnonymous = CurrentAccount == null || CurrentAccount.IsAnonymous;
			AnonymousAccount = new TormeraLoginAccount(username, password, true, tormeraConfig?.getCommonConfig());
			if (currentWasAnonymous)
			{
				CurrentAccount = AnonymousAccount;
			}
		}

		private static TormeraLoginAccount asTormeraAccount(ITormeraLoginAccount account)
		{
			TormeraLoginAccount acc = account as TormeraLoginAccount;
			if (acc == null && account != null)
			{
				acc = new TormeraLoginAccount(account.Username, account.Password, account.IsAnonymous, null);
			}
			return acc;
		}

		/// <summary>
		/// Opens a session for the given account (the old login's form). True when a server accepted it.
		/// </summary>
		public bool createSessionForNewAccount(ITormeraLoginAccount account, bool keepData)
		{
			TormeraLoginAccount acc = asTormeraAccount(account) ?? AnonymousAccount;
			bool accountChanged = !sameAccount(acc, CurrentAccount);
			NewSessionRequestReason reason = accountChanged ? NewSessionRequestReason.AccountChange : NewSessionRequestReason.Startup;
			return createNewSession(acc, keepData, null, reason) == SessionAPI.InitSessionResponseType.OK;
		}

		/// <summary>
		/// Opens a session. A null account takes the one saved in the settings, or the anonymous one.
		/// A given server is tried first, then the discovery list.
		/// </summary>
		public SessionAPI.InitSessionResponseType createNewSession(TormeraLoginAccount account, bool keepData, string preferredServer, NewSessionRequestReason reason)
		{
			if (account == null)
			{
				account = TormeraLoginManager.readAccountFromRegistry() ?? AnonymousAccount;
			}

			SessionAPI.InitSessionResponseType result = SessionAPI.InitSessionResponseType.ConnectionFailure;
			bool accountChanged;
			lock (sessionLock)
			{
				accountChanged = !sameAccount(account, CurrentAccount);
				List<string> servers = new List<string>();
				if (!string.IsNullOrEmpty(preferredServer))
					servers.Add(preferredServer);
				SessionData current = TormeraServerBaseAPI.GetCurrentSession();
				if (current != null && !servers.Contains(current.Host))
					servers.Add(current.Host);
				foreach (string s in DiscoveryAPI.DiscoverServers())
				{
					if (!servers.Contains(s))
						servers.Add(s);
				}

				foreach (string server in servers)
				{
					SessionAPI.InitSessionResponse response = SessionAPI.initSession(server, account, TormeraServerBaseAPI.GetPreviousSessionId(), accountChanged ? keepData : (bool?)null);
					result = response.type;
					if (result == SessionAPI.InitSessionResponseType.OK)
					{
						CurrentAccount = account;
						TormeraServerBaseAPI.SetCurrentSession(response.session);
						if (response.forceLogout && !account.IsAnonymous)
						{
							ActionShowMessageOnForceLogout?.Invoke();
						}
						break;
					}
					// a refused account is refused by every server
					if (result == SessionAPI.InitSessionResponseType.AuthenticationFailure)
						break;
				}

				if (result != SessionAPI.InitSessionResponseType.OK && !InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress
					&& result != SessionAPI.InitSessionResponseType.AuthenticationFailure && TormeraServerBaseAPI.GetCurrentSession() == null)
				{
					InternetStatus.Instance.NoInternetAvailable = true;
				}
			}
			TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();

			Logger.Instance().WriteLog(LogLevels.logINFO, "TormeraSession.createNewSession(" + account + ", keepData=" + keepData + ", " + reason + ") = " + result);
			if (result == SessionAPI.InitSessionResponseType.OK)
			{
				raiseTormeraSessionChanged(accountChanged);
			}
			return result;
		}

		/// <summary>
		/// Rediscovery: opens a session for the account in use on the given server.
		/// </summary>
		public bool createNewSession(string server)
		{
			if (string.IsNullOrEmpty(server))
				return false;
			TormeraLoginAccount account = CurrentAccount ?? AnonymousAccount;
			SessionAPI.InitSessionResponse response = SessionAPI.initSession(server, account, TormeraServerBaseAPI.GetPreviousSessionId());
			if (response.type == SessionAPI.InitSessionResponseType.OK)
			{
				TormeraServerBaseAPI.SetCurrentSession(response.session);
				TormeraServerBaseAPI.SetInitialDiscoveryCompletedEvent();
				System.Threading.Tasks.Task.Run(() => raiseTormeraSessionChanged(false));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Ends the server session at exit.
		/// </summary>
		public void CloseTormeraSessions()
		{
			try
			{
				SessionAPI.closeSession();
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraSession.CloseTormeraSessions: " + ex.Message);
			}
		}

		private static bool sameAccount(TormeraLoginAccount a, TormeraLoginAccount b)
		{
			if (a == null || b == null)
				return a == b;
			return a.IsAnonymous == b.IsAnonymous && string.Equals(a.Username, b.Username, StringComparison.Ordinal);
		}
	}
}
