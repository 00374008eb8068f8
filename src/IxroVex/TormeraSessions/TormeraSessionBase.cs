using System;
using ManagedInterfaces;

namespace IxroVex.TormeraSessions
{
	/// <summary>
	/// What every session keeper has: the account in use, the anonymous account and the event
	/// that tells listeners a new server session was opened.
	/// </summary>
	public abstract class TormeraSessionBase
	{
		/// <summary>
		/// Why a new session is asked for.
		/// </summary>
		public enum NewSessionRequestReason
		{
			Startup,
			AccountChange,
			Rediscovery,
			ForcedLogout
		}

		/// <summary>
		/// Shown when the server signed the account out (it was used elsewhere).
		/// </summary>
		public static Action ActionShowMessageOnForceLogout;

		/// <summary>
		/// Raised after each new session; the argument tells whether the account changed.
		/// </summary>
		public event Action<bool> TormeraSessionChanged;

		protected void raiseTormeraSessionChanged(bool accountChanged)
		{
			Action<bool> handler = TormeraSessionChanged;
			if (handler != null)
			{
				foreach (Action<bool> h in handler.GetInvocationList())
				{
					try
					{
						h(accountChanged);
					}
					catch (Exception ex)
					{
						BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.logERROR, "TormeraSessionChanged handler failed: " + ex);
					}
				}
			}
		}

		public TormeraLoginAccount CurrentAccount { get; protected set; } = new TormeraLoginAccount();

		public TormeraLoginAccount AnonymousAccount { get; protected set; } = new TormeraLoginAccount();
	}
}
