using System;
using System.IO;
using System.Reflection;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// What this program is: version, edition flags derived by the edition view (TormeraView),
	/// partner flags, the installation's UUID and how it was started. One instance per process.
	/// </summary>
	public class TormeraInfo : BindableObject
	{
		public static TormeraInfo Instance { get; } = new TormeraInfo();

		private TormeraInfo()
		{
			Version v = typeof(TormeraInfo).Assembly.GetName().Version;
			AppVersion = v == null ? "1.0.0.0" : v.ToString();
		}

		#region version and program

		public string AppVersion { get; set; }

		/// <summary>
		/// The program's name as the GUI shows it.
		/// </summary>
		public string AppName4GUI { get; set; } = "Tormera";

		/// <summary>
		/// Language of the user interface (two letters): the one the program runs in.
		/// </summary>
		public string Language => LanguageSupport.CurrentLanguage;

		/// <summary>
		/// The release channel feedback is filed under (release, beta ...).
		/// </summary>
		public string FeedbackChannel { get; set; } = "release";

		/// <summary>
		/// Version of the capture engine, as it reports it.
		/// </summary>
		public string CaptureBackendVersion { get; set; } = string.Empty;

		public bool IsBeta { get; set; }
		public bool IsDvdNextVersion { get; set; }
		public bool IsWindowsStore { get; set; }
		public bool IsStashPC { get; set; }

		/// <summary>
		/// Started by the installer (first start after setup).
		/// </summary>
		public bool IsStartedByInstaller { get; set; }

		/// <summary>
		/// Whether the tray notifier may run (not in the test tool, not on a Stash PC).
		/// </summary>
		public bool IsNotifierAllowed { get; set; } = true;

		public bool AllowImportExportPlaylists { get; set; } = true;

		#endregion

		#region edition flags (set by TormeraView)

		public bool HasConvert { get; set; }
		public bool HasRadio { get; set; }
		public bool HasWishes { get; set; }
		public bool HasSearch { get; set; } = true;
		public bool WishesJobSettings_TormeraOneMode { get; set; }
		public bool IsTormeraLight { get; set; }
		public bool IsTormeraUniverse { get; set; }
		public bool IsTormeraMusicRecorderView { get; set; }
		public bool SearchHasOnlyLinksButNoRecord { get; set; }
		public EllemexRegistration MusicRecorder_EllemexRegistration { get; set; }
		public bool IsEnterLicenceButtonVisible { get; set; } = true;
		public bool IsStashUnlimitedRipping { get; set; }
		public bool IsRegType_Standard { get; set; }
		public bool IsLANVENEX_2018_PrintVersion { get; set; }
		public bool IsLANVENEX_2018_OnlineVersion { get; set; }
		public bool IsCOBI_2018_OnlineVersion { get; set; }

		public bool HasDashboard { get; set; }
		public bool HasDashboardSearch { get; set; }
		public bool HasDashboardWishes { get; set; }
		public bool HasDashboardTopArtists { get; set; }
		public bool HasDashboardCaptureAudio { get; set; }
		public bool HasDashboardCaptureVideo { get; set; }
		public bool HasDashboardConvert { get; set; }

		public bool HasDashboardCapture => HasDashboardCaptureAudio || HasDashboardCaptureVideo;

		public bool HasDashboardCaptureOrConvert => HasDashboardCapture || HasDashboardConvert;

		public bool isAnyLANVENEX_2018_Version()
		{
			return IsLANVENEX_2018_PrintVersion || IsLANVENEX_2018_OnlineVersion;
		}

		#endregion

		#region UUID

		private string uuid;
		private readonly object uuidLock = new object();

		/// <summary>
		/// The installation's id: made once and kept in the program's data folder.
		/// </summary>
		public string GetUUID()
		{
			lock (uuidLock)
			{
				if (!string.IsNullOrEmpty(uuid))
					return uuid;
				string file = Path.Combine(GenUtils.LocalAppDataRoot, "uuid.txt");
				try
				{
					if (File.Exists(file))
					{
						string stored = File.ReadAllText(file).Trim();
						Guid g;
						if (Guid.TryParse(stored, out g))
						{
							uuid = g.ToString();
							return uuid;
						}
					}
					uuid = Guid.NewGuid().ToString();
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllText(file, uuid);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.logERROR, "TormeraInfo.GetUUID: " + ex.Message);
					if (string.IsNullOrEmpty(uuid))
						uuid = Guid.NewGuid().ToString();
				}
				return uuid;
			}
		}

		#endregion
	}
}
