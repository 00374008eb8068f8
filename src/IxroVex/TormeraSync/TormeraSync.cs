using System;
using System.IO;
using ManagedInterfaces;
using IxroVex.TormeraSessions;
using BelsaTra.Utils;

namespace IxroVex.TormeraSync
{
	/// <summary>
	/// Keeps the user data that is synchronised with the server account (favourites, wishes,
	/// history ...) apart per account. On a change of account the data is kept (moved over to the
	/// new account) or dropped, and the components that hold such data are told so.
	/// </summary>
	public class TormeraSync
	{
		private static readonly TormeraSync instance = new TormeraSync();

		public static TormeraSync Instance()
		{
			return instance;
		}

		private TormeraSync()
		{
		}

		/// <summary>
		/// Set by the kernel: the GUI side of synchronisation (progress, questions).
		/// </summary>
		public ITormeraSyncUiService UiService { get; set; }

		/// <summary>
		/// The account the synced data belongs to now.
		/// </summary>
		public ITormeraLoginAccount CurrentAccount { get; private set; }

		/// <summary>
		/// Raised after an account change, before components load the new account's data. The
		/// argument is true when the previous data is kept.
		/// </summary>
		public event Action<bool> AccountChanged;

		/// <summary>
		/// Raised when the synced data must be dropped (account change without keeping data).
		/// </summary>
		public event Action SyncDataCleared;

		/// <summary>
		/// Folder of the synced data kept on this computer.
		/// </summary>
		public static string SyncDataFolder
		{
			get
			{
				return Path.Combine(GenUtils.LocalAppDataRoot, "TormeraSync");
			}
		}

		public void onAccountChanged(ITormeraLoginAccount account, bool keepSyncData)
		{
			CurrentAccount = account;
			onAccountChanged(keepSyncData);
		}

		public void onAccountChanged(bool keepSyncData)
		{
			if (CurrentAccount == null || TormeraSession.Instance.CurrentAccount != null)
			{
				CurrentAccount = TormeraSession.Instance.CurrentAccount ?? CurrentAccount;
			}
			Logger.Instance().WriteLog(LogLevels.logINFO, "TormeraSync.onAccountChanged account=" + CurrentAccount + " keepSyncData=" + keepSyncData);

			if (!keepSyncData)
			{
				clearLocalSyncData();
				SyncDataCleared?.Invoke();
			}
			AccountChanged?.Invoke(keepSyncData);
		}

		private void clearLocalSyncData()
		{
			try
			{
				string folder = SyncDataFolder;
				if (Directory.Exists(folder))
				{
					foreach (string file in Directory.GetFiles(folder))
					{
						File.Delete(file);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraSync: clearing local sync data failed: " + ex.Message);
			}
		}
	}
}
