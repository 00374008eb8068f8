/*
 * Declares the shared state, abstract hooks and initialization of the radio business logic partial
 * class. initializeRTBusinessLogic builds the config, data model and managers in dependency order.
 * It also registers for server events and session changes and starts the age timer. When an older
 * buffers folder exists, it starts a background copy. The lock and server lists here are shared by
 * the ripping-thread callbacks in the other part of the class.
 */
using IxroVex.AutoRipContext;
using IxroVex.TormeraServerAPI;
using SolneTor;
using ManagedConfig;
using ManagedInterfaces;
using System;
using System.Runtime.InteropServices;

namespace IxroVex
{
	[Guid("47DC5514-702F-42ED-8FCF-FC8B5D4E29C8")]
	public abstract partial class RTBusinessLogic : GlobalPlayer.ItemPlayerBase, ItemDisplaySetterInterface, 
		GlobalPlayer.IVolumeControlListener, ICODisturberManaged
	{
		/// <summary>
		/// Results of the subclass dialogs: the cut warning dialog and the stop-all dialog.
		/// </summary>
		protected enum eCutWarningReturnType { rip_and_cut, continuos, cancel };
		protected enum eStopAutomaticDialogReturnCode { finish_and_stop, stop_now, cancel };

		#region static

		/// <summary>
		/// Null means no limit; otherwise StartRTListItemRipping stops starting items once
		/// RipManager's count reaches this value.
		/// </summary>
		public static int? RecordingStationsLimitation = null;
		/// <summary>
		/// IsLimitThresholdOk compares each item's CutQuality against this value.
		/// </summary>
		private static int CUT_THRESHOLD = 60;

        public static Action<string> ActionSearchStation = null;

        public static string affiliateID = string.Empty;

		#endregion static


		/// <summary>
		/// Created in initializeRTBusinessLogic; SearchQuery reads and writes through it.
		/// </summary>
		private AutoRipContext.RT_Navigation navigationAPI;
		private ServerRequestResurceRevisionHelper _serverRequestResurceRevisionHelper = new ServerRequestResurceRevisionHelper(true);
		/// <summary>
		/// Queues Report messages for the server; stopped in OnTormeraIsClosing.
		/// </summary>
		public BroadcastAPINotificationThread _broadcastNotificationThread = new BroadcastAPINotificationThread();

		public PostProcessing.IPostProcessing postProcessing;

		public AutoRipContext.SongHistoryHelper               SongHistory            { get; } = new AutoRipContext.SongHistoryHelper();
		public AutoRipContext.MediaItemIDHelper               MediaItemIDHelper      { get; } = new AutoRipContext.MediaItemIDHelper();
		public AutoRipContext.FailedServerManager             FailedSrvManager         { get; } = new FailedServerManager();
		/// <summary>
		/// Guards _startedServers, _stoppedServers and _connectedServers, which ripping threads and
		/// the UI thread both use.
		/// </summary>
		private readonly Object _serversSynckLock = new Object();
		private System.Collections.Generic.List<string> _startedServers = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Stops reported by ripping threads wait here until processAllStoppedServers handles them.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ServerStopCode>> _stoppedServers = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ServerStopCode>>();

		#region business logic data

		private IAutoRipConfig _autoCfg;
		private ICommonConfig _cmnCfg;

		/// <summary>
		/// Holds replace events whose revision is ahead of the stored one, until LoadServerResponse
		/// reaches that revision.
		/// </summary>
		private System.Collections.Generic.List<jData.events.List.ReplaceItems> _replaceItemsQueue = new System.Collections.Generic.List<jData.events.List.ReplaceItems>();

        private RTDataModel _rtDataModel;

		public AutoRipContext.RadioStationsRestrictionsDataModel RadioStationsRestrictions { get; private set; }
		public AutoRipContext.QueryBuilder                       QBuilder                  { get; private set; }

		public IAutoRipConfig AutoRipCfg                               { get   { return _autoCfg;  }}
		public RTDataModel    DataModel													   { get   { return _rtDataModel; }}
		
		public AutoRipContext.RadioFavoritesBusinessLogic    RadioFavBsLogic           { get; private set; }
		public AutoRipContext.RippingLimitBusinessLogic      LimitationBusinessLogic   { get; private set; }
		public AutoRipContext.RipperManager                  RipManager                { get; private set; }
		public AutoRipContext.RTRecordingTimerBusinessLogic RecordingTimerBusinessLogic { get; private set; }
        public AutoRipContext.LeftSideRestrictions LeftSideRestrictions { get; private set; }
		/// <summary>
		/// Maps stream UIDs to their recording type; updated in ReportRecordStateToTormeraServer
		/// and read for server updates.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, eRecordRipType> _connectedServers = new System.Collections.Generic.Dictionary<string, eRecordRipType>();

		private System.Windows.Threading.DispatcherTimer _updateAgeTimer;

		/// <summary>
		/// Song IDs already reported, compared with RipManager's received events.
		/// </summary>
		private System.Collections.Generic.HashSet<string> reportedTrackBegins = new System.Collections.Generic.HashSet<string>();
		private System.Collections.Generic.HashSet<string> reportedTrackEnds = new System.Collections.Generic.HashSet<string>();
		private System.Collections.Generic.HashSet<string> reportedTCRs = new System.Collections.Generic.HashSet<string>();

		/// <summary>
		/// Set through SetHandlerForShowingInfoThatTimersAreRunning; the exit check asks it.
		/// </summary>
		public Func<bool> ScheduledTimersAllowTormeraToExit;

		/// <summary>
		/// Toggled by pauseOrResumePlaying and cleared whenever playback starts or stops.
		/// </summary>
		private bool _pauseListening;
		/// <summary>
		/// Set only when an old buffers folder is being imported; cancelled on closing.
		/// </summary>
		private System.Threading.CancellationTokenSource importBuffersFolderTokenSource;

		public static string DefaultFavoriteListName { get; set; }
		public string LastSingleViewUID { get; set; }
		public bool IsBackEnabled { get; set; }
		public bool IsDeleteFavListEnabled { get; set; }	
		public string CurrentFavLisName { get; set; }
		public string ActiveFavListName { get; set; }
		public string MassRecordingUrl { get; set; }
		public bool? IsCurrentViewPinned { get; set; }
		public string SearchQuery
		{
			// Proxies the navigation object, so it needs initializeRTBusinessLogic to have run.
			get { return this.navigationAPI.SearchQuery; }
			set { this.navigationAPI.SearchQuery = value; }
		}
		public string RecordingNavigationURL { get; set; }
		public eRadioViewNavigationType CurrentRadioNavigationType { get; set; }

		/// <summary>
		/// Keyed by sub-resource name, with the jData class names that may be dropped there;
		/// replaced on each server answer.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> AllowedDropTarget { get; set; }
		public JobLimitBusinessLogicCSS JobLimitBusinessLogic
		{   get ;private set; }
		#endregion business logic data

		#region abstract members

		/// <summary>
		/// Implemented by the subclass: ripper start, native playback, dialogs and job
		/// notifications.
		/// </summary>
		public abstract RippingThread startRippingItem(RTStreamItem item, RippingMode mode, bool listen, string recordingJobComment);
		public abstract void PlayMp3Buffer(IntPtr mp3Buffer);
		public abstract IUnmanagedDialogWrapper getRipperDlgWrapper();
		protected abstract eCutWarningReturnType ShowCutWarningDlg();
		protected abstract eStopAutomaticDialogReturnCode ShowStopAllDialog(int runningServers);
		public abstract void OnPlayPause(bool bPause);
		public abstract void OpenAddManuallyStationMFCDialog(string filePath);
		public abstract void notifyJobManager(long bytes);
		public abstract bool checkNegativeFilter(string artist, string title);
		public abstract void OnPlayStarted(string streamUID);
		public abstract void OnPlayStopped(string streamUID);

		#endregion abstract members

		#region initialization

		/// <summary>
		/// Order matters here: RipManager needs the data model, limitation logic needs RipManager,
		/// and QBuilder needs the restrictions and limitation data. The favorites logic and
		/// navigation are built on QBuilder.
		/// </summary>
		protected void initializeRTBusinessLogic(ITormeraInterfaces tormeraInterfaces)
		{
			using (new BelsaTra.BaseServices.DebugUtils.ScopedTraceNET("RTBusinessLogic ctor"))
			{
				_autoCfg = RSConfigWrapper.Instance.getAutoRipConfig();
				_cmnCfg = RSConfigWrapper.Instance.getCommonConfig();
				_rtDataModel = new RTDataModel(_autoCfg, SongHistory);
				RadioStationsRestrictions = new AutoRipContext.RadioStationsRestrictionsDataModel(AutoRipCfg.getRadioStationsRestrictionsCfg());
				LeftSideRestrictions = new AutoRipContext.LeftSideRestrictions(AutoRipCfg.getRadioLeftSideRestrictionCfg());
				// Static query values are read from config, so every QueryBuilder shares them.
				AutoRipContext.QueryBuilder.CountryCode = CommonConfig.Instance.CountryCodeFromServer;
				AutoRipContext.QueryBuilder.Latitude = CommonConfig.Instance.LatitudeFromServer;
				AutoRipContext.QueryBuilder.Longitude = CommonConfig.Instance.LongitudeFromServer;
				AutoRipContext.QueryBuilder.SortType = (eStationsSortType)_autoCfg.getSortType();
				RipManager = new AutoRipContext.RipperManager(this, _rtDataModel, tormeraInterfaces);
				LimitationBusinessLogic = new AutoRipContext.RippingLimitBusinessLogic(_autoCfg, RipManager);
				QBuilder = new AutoRipContext.QueryBuilder(RadioStationsRestrictions, LeftSideRestrictions, LimitationBusinessLogic.LimitationDataModel_AutoRip, _rtDataModel.RipDataContext.TilesInfo);
				RadioFavBsLogic = new AutoRipContext.RadioFavoritesBusinessLogic(QBuilder);

				this.playerDataModel.IsPositionSliderVisible = false;
				GlobalPlayer.PlayList.AutoRipPlayerInstance = this;

				_updateAgeTimer = new System.Windows.Threading.DispatcherTimer();
				// Updates stream ages once per second on the dispatcher.
				_updateAgeTimer.Interval = TimeSpan.FromSeconds(1);
				_updateAgeTimer.Tick += _rtDataModel.updateStreamAge;
				_updateAgeTimer.Start();

				TormeraEvents.MessageEventDelegate messageHandler = TormeraMessageEventsHandler;
				// One handler covers five broadcast resources and every broadcaststream message.
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcast", "radio", messageHandler);
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcast", "suggestion", messageHandler);
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcast", "showsAndPodcats", messageHandler);
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcast", "artist", messageHandler);
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcast", "songHistory", messageHandler);
				TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener("broadcaststream", null, messageHandler);

				RecordingTimerBusinessLogic = new AutoRipContext.RTRecordingTimerBusinessLogic(_autoCfg, this);
				// Answers from navigation come back through OnNewApiNavigateDone.
				navigationAPI = new AutoRipContext.RT_Navigation(QBuilder, _serverRequestResurceRevisionHelper, OnNewApiNavigateDone);
				TormeraSessions.TormeraSession.Instance.TormeraSessionChanged += this.OnTormeraSessionChanged;
				JobLimitBusinessLogic = new AutoRipContext.JobLimitBusinessLogicCSS(_rtDataModel.JobLimitDataModel);
				IsBackEnabled = false;
				// Lets a scheduled recording timer keep the application from closing; see
				// CanExitTormera.
				TormeraKernelBase.addActionThatCanPreventTormeraExit(CanExitTormera);
				postProcessing = tormeraInterfaces.getPostProcessing();

				// The folder is stored in config, so an interrupted copy resumes on the next
				// start.
				if (!string.IsNullOrEmpty(ImportFromOlderVersion.PreviousVersionRippingBuffersFolder))
				{
					CommonConfig.Instance.PreviousVersion_RippedBuffersFolder = ImportFromOlderVersion.PreviousVersionRippingBuffersFolder;
				}
				if (System.IO.Directory.Exists(CommonConfig.Instance.PreviousVersion_RippedBuffersFolder))
				{
					importBuffersFolderTokenSource = new System.Threading.CancellationTokenSource();
					System.Threading.Tasks.Task.Run(() => importBuffersFromPreviousVersion(importBuffersFolderTokenSource.Token));
				}
			}
		}

		/// <summary>
		/// Copies the old ripping buffers into the local app data folder. The config entry is
		/// cleared only when the copy ends without cancellation, so a cancelled copy continues next
		/// time.
		/// </summary>
		private void importBuffersFromPreviousVersion(System.Threading.CancellationToken ct)
		{
			var oldBuffersFolder = CommonConfig.Instance.PreviousVersion_RippedBuffersFolder;
			if (!System.IO.Directory.Exists(oldBuffersFolder))
			{
				return;
			}
			BelsaTra.Utils.Logger.Instance().WriteLog(
				BelsaTra.Utils.LogLevels.qaImport,
				"ImportOldData: Starting (or continuing) copying the old ripping buffers folder " + oldBuffersFolder);
			BelsaTra.Utils.GenUtils.XCopy(oldBuffersFolder, BelsaTra.Utils.GenUtils.GetLocalAppDataFolder("AudioCutterCore"), ct);
			if (!ct.IsCancellationRequested)
			{
				CommonConfig.Instance.PreviousVersion_RippedBuffersFolder = "";
			}
		}

		#endregion initialization

		#region events

		public event Action<bool> showSoftStopFinnishMessageEvent;
		public event Action<string> showRecordingJobFailedMessageEvent;

		/// <summary>
		/// Sets the handler that CanExitTormera asks when scheduled timer jobs exist.
		/// </summary>
		public void SetHandlerForShowingInfoThatTimersAreRunning(Func<bool> scheduledTimersAllowTormeraToExit)
		{
			this.ScheduledTimersAllowTormeraToExit = scheduledTimersAllowTormeraToExit;
		}

		#endregion events
	}
}
