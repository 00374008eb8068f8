/*
 * Exposes the capture settings as typed properties over a shared key/value store reached through
 * Config.Instance, covering 45 keys under MACHINE. and USER. prefixes. Each instance works in one
 * of two modes fixed at construction. Online instances, such as the static Instance, read the
 * store on every get and write it on every set. Offline instances copy every value into fields
 * once through LoadFromConfig and send them back only when SaveToConfig is called.
 * RegisterConfigValues supplies each key's registered default and records the key sections that
 * IsKeyMine later matches against, and ResetToDefaults assigns the same defaults through the
 * property setters.
 */
using System.Collections.Generic;
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
	/// <summary>
	/// Each setting has a const key, a backing field and a property of matching type. Adding or
	/// changing one means touching the const, field, property, RegisterConfigValues,
	/// LoadFromConfig, SaveToConfig and ResetToDefaults together. Otherwise one of the two modes,
	/// or the defaults, go out of step with the rest.
	/// </summary>
	public class CaptureConfig
	{
		/// <summary>
		/// Store taken from Config.Instance when the object is built. All property reads and
		/// writes, LoadFromConfig and SaveToConfig go through it, while RegisterConfigValues uses
		/// Config.Instance directly.
		/// </summary>
		IConfig config;
		/// <summary>
		/// Set once in the constructor and never changed afterwards. True sends every property get
		/// and set straight to the store, while false keeps values in the fields below until
		/// SaveToConfig.
		/// </summary>
		bool onlineMode;

		/// <summary>
		/// The string values, not the const names, are what the store is looked up by, so editing a
		/// string leaves any value stored under the old string unreachable. These first 18 keys
		/// share the MACHINE.TB_Capture prefix.
		/// </summary>
		public const string key_CheckAudioFingerprint = "MACHINE.TB_Capture.CheckAudioFingerprint";
		public const string key_KeepAudioFingerprints = "MACHINE.TB_Capture.KeepAudioFingerprints";
		public const string key_ApplyAudioWatermarking = "MACHINE.TB_Capture.ApplyAudioWatermarking";
		public const string key_RemoveSilenceAtBeginning = "MACHINE.TB_Capture.RemoveSilenceAtBeginning";
		public const string key_VideoBlacknessWhenNoCaptureWindow = "MACHINE.TB_Capture.VideoBlacknessWhenNoCaptureWindow";
		public const string key_StartPlaybackTimeout = "MACHINE.TB_Capture.StartPlaybackTimeout";
		public const string key_TrackPositionResetMillisecs = "MACHINE.TB_Capture.TrackPositionResetMillisecs";
		public const string key_ITunesMissingSecsAllowedInTrack = "MACHINE.TB_Capture.ITunesMissingSecsAllowedInTrack";
		public const string key_ITunesMissingSecsAllowedInAudibleTrack = "MACHINE.TB_Capture.ITunesMissingSecsAllowedInAudibleTrack";
		public const string key_PerfectAudioEndBias = "MACHINE.TB_Capture.PerfectAudioEndBias";
		public const string key_AnalyzeVideoCapturing = "MACHINE.TB_Capture.AnalyzeVideoCapturing";
		public const string key_AnalyzeVideoCapturingAudioSilenceThreshold = "MACHINE.TB_Capture.AnalyzeVideoCapturingAudioSilenceThreshold";
		public const string key_MediaRevocationBaseUrl = "MACHINE.TB_Capture.MediaRevocationBaseUrl";
		public const string key_DebugForceStopPauseAtStart = "MACHINE.TB_Capture.DebugForceStopPauseAtStart";
		public const string key_DebugDisableScreenEnhancements = "MACHINE.TB_Capture.DebugDisableScreenEnhancements";
		public const string key_DebugExtractFrameValue = "MACHINE.TB_Capture.DebugExtractFrameValue";
		public const string key_DebugSynchcronizedVideoEncoderForceStopTimeout = "MACHINE.TB_Capture.DebugSynchcronizedVideoEncoderForceStopTimeout";
		public const string key_CapturePriority = "MACHINE.TB_Capture.CapturePriority";
		/// <summary>
		/// The remaining 27 keys use the USER. prefix instead. Nothing in this class treats the two
		/// prefixes differently.
		/// </summary>
		public const string key_FullScreenMode = "USER.TB_Capture.FullScreenMode";
		public const string key_DebugFullScreenMode = "USER.TB_Capture.DebugFullScreenMode";
		public const string key_PerfectAudio = "USER.TB_Capture.PerfectAudio";
		public const string key_PerfectAudioRetryCount = "USER.TB_Capture.PerfectAudioRetryCount";
		public const string key_PerfectAudioForce1XSpeed = "USER.TB_Capture.PerfectAudioForce1XSpeed";
		public const string key_AudiobookSplitIntoChapters = "USER.TB_Capture.AudiobookSplitIntoChapters";
		public const string key_AudiobookChapterMinDuration = "USER.TB_Capture.AudiobookChapterMinDuration";
		public const string key_AudiobookChapterSilenceSeparatorMinDuration = "USER.TB_Capture.AudiobookChapterSilenceSeparatorMinDuration";
		public const string key_AudiobookMinOriginalAudioBitrate = "USER.TB_Capture.AudiobookMinOriginalAudioBitrate";
		public const string key_CompleteVideoWhenRecordingCanceled = "USER.TB_Capture.CompleteVideoWhenRecordingCanceled";
		public const string key_PlayerVolumeLevelInBatchModeEnabled = "USER.TB_Capture.PlayerVolumeLevelInBatchModeEnabled";
		public const string key_PlayerVolumeLevelInBatchMode = "USER.TB_Capture.PlayerVolumeLevelInBatchMode";
		public const string key_FirstTimeBatchingWithWmp = "USER.TB_Capture.FirstTimeBatchingWithWmp";
		public const string key_FirstTimeBatchingVideoWithItunes = "USER.TB_Capture.FirstTimeBatchingVideoWithItunes";
		public const string key_FirstTimeBatchingAudioWithItunes = "USER.TB_Capture.FirstTimeBatchingAudioWithItunes";
		public const string key_ShowProtectedVideoConversionWarning = "USER.TB_Capture.ShowProtectedVideoConversionWarning";
		public const string key_ShowUnregisterFiltersWarning = "USER.TB_Capture.ShowUnregisterFiltersWarning";
		public const string key_FreeformVideoXOffset = "USER.TB_Capture.FreeformVideoXOffset";
		public const string key_FreeformVideoYOffset = "USER.TB_Capture.FreeformVideoYOffset";
		public const string key_FreeformVideoWidth = "USER.TB_Capture.FreeformVideoWidth";
		public const string key_FreeformVideoHeight = "USER.TB_Capture.FreeformVideoHeight";
		public const string key_FreeformCaptureFullscreen = "USER.TB_Capture.FreeformCaptureFullscreen";
		public const string key_FreeformCaptureStopTimerIntervalMinutes = "USER.TB_Capture.FreeformCaptureStopTimerIntervalMinutes";
		public const string key_FreeformCaptureStopTimerMinutes = "USER.TB_Capture.FreeformCaptureStopTimerMinutes";
		public const string key_DVDRecorderAvailableOnWin8OrLater = "USER.TB_Capture.DVDRecorderAvailableOnWin8OrLater";
		public const string key_VideoFPS = "USER.TB_Capture.VideoFPS";
		public const string key_VideoResolution = "USER.TB_Capture.VideoResolution";

		/// <summary>
		/// One backing field per key, typed to match the accessor that fills it: Is for the 21
		/// bools, GetInt for the 21 ints, GetString for the 2 strings and GetDouble for the one
		/// double. Offline they hold the working copy, while online they only cache the last value
		/// read or written.
		/// </summary>
		int value_CheckAudioFingerprint;
		bool value_KeepAudioFingerprints;
		bool value_ApplyAudioWatermarking;
		bool value_RemoveSilenceAtBeginning;
		bool value_VideoBlacknessWhenNoCaptureWindow;
		int value_StartPlaybackTimeout;
		int value_TrackPositionResetMillisecs;
		int value_ITunesMissingSecsAllowedInTrack;
		int value_ITunesMissingSecsAllowedInAudibleTrack;
		int value_PerfectAudioEndBias;
		bool value_AnalyzeVideoCapturing;
		int value_AnalyzeVideoCapturingAudioSilenceThreshold;
		string value_MediaRevocationBaseUrl;
		int value_DebugForceStopPauseAtStart;
		bool value_DebugDisableScreenEnhancements;
		bool value_DebugExtractFrameValue;
		int value_DebugSynchcronizedVideoEncoderForceStopTimeout;
		string value_CapturePriority;
		bool value_FullScreenMode;
		bool value_DebugFullScreenMode;
		bool value_PerfectAudio;
		int value_PerfectAudioRetryCount;
		bool value_PerfectAudioForce1XSpeed;
		bool value_AudiobookSplitIntoChapters;
		int value_AudiobookChapterMinDuration;
		int value_AudiobookChapterSilenceSeparatorMinDuration;
		int value_AudiobookMinOriginalAudioBitrate;
		bool value_CompleteVideoWhenRecordingCanceled;
		bool value_PlayerVolumeLevelInBatchModeEnabled;
		int value_PlayerVolumeLevelInBatchMode;
		bool value_FirstTimeBatchingWithWmp;
		bool value_FirstTimeBatchingVideoWithItunes;
		bool value_FirstTimeBatchingAudioWithItunes;
		bool value_ShowProtectedVideoConversionWarning;
		bool value_ShowUnregisterFiltersWarning;
		int value_FreeformVideoXOffset;
		int value_FreeformVideoYOffset;
		int value_FreeformVideoWidth;
		int value_FreeformVideoHeight;
		bool value_FreeformCaptureFullscreen;
		int value_FreeformCaptureStopTimerIntervalMinutes;
		int value_FreeformCaptureStopTimerMinutes;
		bool value_DVDRecorderAvailableOnWin8OrLater;
		double value_VideoFPS;
		int value_VideoResolution;

		/// <summary>
		/// Shared online instance. Because it keeps no snapshot, a change written to the store by
		/// any other code shows up on its next get.
		/// </summary>
		public static CaptureConfig Instance { get; private set; }
		/// <summary>
		/// The runtime runs this before the type's first use. Because Instance is online, its
		/// constructor skips LoadFromConfig, so creating it reads nothing from the store and does
		/// not depend on RegisterConfigValues having run.
		/// </summary>
		static CaptureConfig()
		{
			Instance = new CaptureConfig(true);
		}

		/// <summary>
		/// With the default false this builds an offline snapshot whose values reflect the store at
		/// construction time; later store changes are not seen by it.
		/// </summary>
		public CaptureConfig(bool onlineMode = false)
		{
			config = Config.Instance; this.onlineMode = onlineMode;
			// Only offline instances load eagerly, since online getters fetch each value on demand
			// anyway.
			if (!onlineMode) LoadFromConfig();
		}

		/// <summary>
		/// Registers each key with its default on Config.Instance, then passes the key to AddMyKey
		/// so its section lands in mySections. IsKeyMine on this object returns false for every key
		/// until this has run. The literals are the same ones ResetToDefaults assigns, for example
		/// 60 for StartPlaybackTimeout and 3 for PerfectAudioRetryCount, so a changed default has
		/// to be edited in both places.
		/// </summary>
		public void RegisterConfigValues()
		{
			// The type of each default literal (int, bool, string or double) matches the accessor
			// its property later uses, for example an int 0 here for GetInt.
			Config.Instance.Register(key_CheckAudioFingerprint, 0);
			AddMyKey(key_CheckAudioFingerprint);
			Config.Instance.Register(key_KeepAudioFingerprints, false);
			AddMyKey(key_KeepAudioFingerprints);
			Config.Instance.Register(key_ApplyAudioWatermarking, false);
			AddMyKey(key_ApplyAudioWatermarking);
			Config.Instance.Register(key_RemoveSilenceAtBeginning, false);
			AddMyKey(key_RemoveSilenceAtBeginning);
			Config.Instance.Register(key_VideoBlacknessWhenNoCaptureWindow, true);
			AddMyKey(key_VideoBlacknessWhenNoCaptureWindow);
			Config.Instance.Register(key_StartPlaybackTimeout, 60);
			AddMyKey(key_StartPlaybackTimeout);
			Config.Instance.Register(key_TrackPositionResetMillisecs, 200);
			AddMyKey(key_TrackPositionResetMillisecs);
			Config.Instance.Register(key_ITunesMissingSecsAllowedInTrack, 60);
			AddMyKey(key_ITunesMissingSecsAllowedInTrack);
			Config.Instance.Register(key_ITunesMissingSecsAllowedInAudibleTrack, 1000);
			AddMyKey(key_ITunesMissingSecsAllowedInAudibleTrack);
			Config.Instance.Register(key_PerfectAudioEndBias, 300);
			AddMyKey(key_PerfectAudioEndBias);
			Config.Instance.Register(key_AnalyzeVideoCapturing, false);
			AddMyKey(key_AnalyzeVideoCapturing);
			Config.Instance.Register(key_AnalyzeVideoCapturingAudioSilenceThreshold, 4);
			AddMyKey(key_AnalyzeVideoCapturingAudioSilenceThreshold);
			// One of the two string defaults, the other being "normal" for CapturePriority. Both
			// are read back with GetString.
			Config.Instance.Register(key_MediaRevocationBaseUrl, "http://media.example/revocation");
			AddMyKey(key_MediaRevocationBaseUrl);
			// -1 is the only negative default and is registered as an int like the other numeric
			// keys.
			Config.Instance.Register(key_DebugForceStopPauseAtStart, -1);
			AddMyKey(key_DebugForceStopPauseAtStart);
			Config.Instance.Register(key_DebugDisableScreenEnhancements, true);
			AddMyKey(key_DebugDisableScreenEnhancements);
			Config.Instance.Register(key_DebugExtractFrameValue, false);
			AddMyKey(key_DebugExtractFrameValue);
			Config.Instance.Register(key_DebugSynchcronizedVideoEncoderForceStopTimeout, 120000);
			AddMyKey(key_DebugSynchcronizedVideoEncoderForceStopTimeout);
			Config.Instance.Register(key_CapturePriority, "normal");
			AddMyKey(key_CapturePriority);
			Config.Instance.Register(key_FullScreenMode, false);
			AddMyKey(key_FullScreenMode);
			Config.Instance.Register(key_DebugFullScreenMode, false);
			AddMyKey(key_DebugFullScreenMode);
			Config.Instance.Register(key_PerfectAudio, false);
			AddMyKey(key_PerfectAudio);
			Config.Instance.Register(key_PerfectAudioRetryCount, 3);
			AddMyKey(key_PerfectAudioRetryCount);
			Config.Instance.Register(key_PerfectAudioForce1XSpeed, false);
			AddMyKey(key_PerfectAudioForce1XSpeed);
			Config.Instance.Register(key_AudiobookSplitIntoChapters, false);
			AddMyKey(key_AudiobookSplitIntoChapters);
			Config.Instance.Register(key_AudiobookChapterMinDuration, 1800);
			AddMyKey(key_AudiobookChapterMinDuration);
			Config.Instance.Register(key_AudiobookChapterSilenceSeparatorMinDuration, 3);
			AddMyKey(key_AudiobookChapterSilenceSeparatorMinDuration);
			Config.Instance.Register(key_AudiobookMinOriginalAudioBitrate, 40);
			AddMyKey(key_AudiobookMinOriginalAudioBitrate);
			Config.Instance.Register(key_CompleteVideoWhenRecordingCanceled, false);
			AddMyKey(key_CompleteVideoWhenRecordingCanceled);
			Config.Instance.Register(key_PlayerVolumeLevelInBatchModeEnabled, true);
			AddMyKey(key_PlayerVolumeLevelInBatchModeEnabled);
			Config.Instance.Register(key_PlayerVolumeLevelInBatchMode, 100);
			AddMyKey(key_PlayerVolumeLevelInBatchMode);
			Config.Instance.Register(key_FirstTimeBatchingWithWmp, true);
			AddMyKey(key_FirstTimeBatchingWithWmp);
			Config.Instance.Register(key_FirstTimeBatchingVideoWithItunes, true);
			AddMyKey(key_FirstTimeBatchingVideoWithItunes);
			Config.Instance.Register(key_FirstTimeBatchingAudioWithItunes, true);
			AddMyKey(key_FirstTimeBatchingAudioWithItunes);
			Config.Instance.Register(key_ShowProtectedVideoConversionWarning, true);
			AddMyKey(key_ShowProtectedVideoConversionWarning);
			Config.Instance.Register(key_ShowUnregisterFiltersWarning, true);
			AddMyKey(key_ShowUnregisterFiltersWarning);
			Config.Instance.Register(key_FreeformVideoXOffset, 3);
			AddMyKey(key_FreeformVideoXOffset);
			Config.Instance.Register(key_FreeformVideoYOffset, 63);
			AddMyKey(key_FreeformVideoYOffset);
			Config.Instance.Register(key_FreeformVideoWidth, 320);
			AddMyKey(key_FreeformVideoWidth);
			Config.Instance.Register(key_FreeformVideoHeight, 240);
			AddMyKey(key_FreeformVideoHeight);
			Config.Instance.Register(key_FreeformCaptureFullscreen, false);
			AddMyKey(key_FreeformCaptureFullscreen);
			Config.Instance.Register(key_FreeformCaptureStopTimerIntervalMinutes, 600);
			AddMyKey(key_FreeformCaptureStopTimerIntervalMinutes);
			Config.Instance.Register(key_FreeformCaptureStopTimerMinutes, 60);
			AddMyKey(key_FreeformCaptureStopTimerMinutes);
			Config.Instance.Register(key_DVDRecorderAvailableOnWin8OrLater, false);
			AddMyKey(key_DVDRecorderAvailableOnWin8OrLater);
			// 23.98 is a double literal, the only non-integer default, matching the GetDouble read
			// in VideoFPS.
			Config.Instance.Register(key_VideoFPS, 23.98);
			AddMyKey(key_VideoFPS);
			// Last registration. mySections now holds one entry per distinct section among the 45
			// keys, because HashSet.Add ignores repeats.
			Config.Instance.Register(key_VideoResolution, 0);
			AddMyKey(key_VideoResolution);
		}

		/// <summary>
		/// Int setting with registered and reset default 0. Every property below follows this same
		/// get/set shape with its own key, field and accessor. None of the setters checks ranges,
		/// so negative or out-of-range values are kept and written unchanged.
		/// </summary>
		public int CheckAudioFingerprint
		{
			// Online, each get re-reads the store and overwrites the field, so the field ends up
			// caching the last value read. Offline, the field alone answers and the store is never
			// touched.
			get
			{
				if (onlineMode)
					value_CheckAudioFingerprint = config.GetInt(key_CheckAudioFingerprint);
				return value_CheckAudioFingerprint;
			}
			// The field is assigned before the store write, so it holds the new value even if Set
			// throws. Offline, nothing reaches the store until SaveToConfig.
			set
			{
				value_CheckAudioFingerprint = value;
				if (onlineMode)
					config.Set(key_CheckAudioFingerprint, value_CheckAudioFingerprint);
			}
		}
		/// <summary>
		/// Bool read through Is, default false in both RegisterConfigValues and ResetToDefaults.
		/// </summary>
		public bool KeepAudioFingerprints
		{
			get
			{
				if (onlineMode)
					value_KeepAudioFingerprints = config.Is(key_KeepAudioFingerprints);
				return value_KeepAudioFingerprints;
			}
			set
			{
				value_KeepAudioFingerprints = value;
				if (onlineMode)
					config.Set(key_KeepAudioFingerprints, value_KeepAudioFingerprints);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool ApplyAudioWatermarking
		{
			get
			{
				if (onlineMode)
					value_ApplyAudioWatermarking = config.Is(key_ApplyAudioWatermarking);
				return value_ApplyAudioWatermarking;
			}
			set
			{
				value_ApplyAudioWatermarking = value;
				if (onlineMode)
					config.Set(key_ApplyAudioWatermarking, value_ApplyAudioWatermarking);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool RemoveSilenceAtBeginning
		{
			get
			{
				if (onlineMode)
					value_RemoveSilenceAtBeginning = config.Is(key_RemoveSilenceAtBeginning);
				return value_RemoveSilenceAtBeginning;
			}
			set
			{
				value_RemoveSilenceAtBeginning = value;
				if (onlineMode)
					config.Set(key_RemoveSilenceAtBeginning, value_RemoveSilenceAtBeginning);
			}
		}
		/// <summary>
		/// Bool via Is with default true. Only 8 of the 21 bool settings default to true, and this
		/// is the first.
		/// </summary>
		public bool VideoBlacknessWhenNoCaptureWindow
		{
			get
			{
				if (onlineMode)
					value_VideoBlacknessWhenNoCaptureWindow = config.Is(key_VideoBlacknessWhenNoCaptureWindow);
				return value_VideoBlacknessWhenNoCaptureWindow;
			}
			set
			{
				value_VideoBlacknessWhenNoCaptureWindow = value;
				if (onlineMode)
					config.Set(key_VideoBlacknessWhenNoCaptureWindow, value_VideoBlacknessWhenNoCaptureWindow);
			}
		}
		/// <summary>
		/// Int via GetInt, default 60. ITunesMissingSecsAllowedInTrack and
		/// FreeformCaptureStopTimerMinutes share that number but use separate keys, so changing one
		/// leaves the others alone.
		/// </summary>
		public int StartPlaybackTimeout
		{
			get
			{
				if (onlineMode)
					value_StartPlaybackTimeout = config.GetInt(key_StartPlaybackTimeout);
				return value_StartPlaybackTimeout;
			}
			set
			{
				value_StartPlaybackTimeout = value;
				if (onlineMode)
					config.Set(key_StartPlaybackTimeout, value_StartPlaybackTimeout);
			}
		}
		/// <summary>
		/// Int via GetInt, default 200.
		/// </summary>
		public int TrackPositionResetMillisecs
		{
			get
			{
				if (onlineMode)
					value_TrackPositionResetMillisecs = config.GetInt(key_TrackPositionResetMillisecs);
				return value_TrackPositionResetMillisecs;
			}
			set
			{
				value_TrackPositionResetMillisecs = value;
				if (onlineMode)
					config.Set(key_TrackPositionResetMillisecs, value_TrackPositionResetMillisecs);
			}
		}
		/// <summary>
		/// Int via GetInt, default 60.
		/// </summary>
		public int ITunesMissingSecsAllowedInTrack
		{
			get
			{
				if (onlineMode)
					value_ITunesMissingSecsAllowedInTrack = config.GetInt(key_ITunesMissingSecsAllowedInTrack);
				return value_ITunesMissingSecsAllowedInTrack;
			}
			set
			{
				value_ITunesMissingSecsAllowedInTrack = value;
				if (onlineMode)
					config.Set(key_ITunesMissingSecsAllowedInTrack, value_ITunesMissingSecsAllowedInTrack);
			}
		}
		/// <summary>
		/// Int via GetInt, default 1000 against 60 for ITunesMissingSecsAllowedInTrack. The two
		/// keys are stored and reset independently and are never combined here.
		/// </summary>
		public int ITunesMissingSecsAllowedInAudibleTrack
		{
			get
			{
				if (onlineMode)
					value_ITunesMissingSecsAllowedInAudibleTrack = config.GetInt(key_ITunesMissingSecsAllowedInAudibleTrack);
				return value_ITunesMissingSecsAllowedInAudibleTrack;
			}
			set
			{
				value_ITunesMissingSecsAllowedInAudibleTrack = value;
				if (onlineMode)
					config.Set(key_ITunesMissingSecsAllowedInAudibleTrack, value_ITunesMissingSecsAllowedInAudibleTrack);
			}
		}
		/// <summary>
		/// Int via GetInt, default 300.
		/// </summary>
		public int PerfectAudioEndBias
		{
			get
			{
				if (onlineMode)
					value_PerfectAudioEndBias = config.GetInt(key_PerfectAudioEndBias);
				return value_PerfectAudioEndBias;
			}
			set
			{
				value_PerfectAudioEndBias = value;
				if (onlineMode)
					config.Set(key_PerfectAudioEndBias, value_PerfectAudioEndBias);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool AnalyzeVideoCapturing
		{
			get
			{
				if (onlineMode)
					value_AnalyzeVideoCapturing = config.Is(key_AnalyzeVideoCapturing);
				return value_AnalyzeVideoCapturing;
			}
			set
			{
				value_AnalyzeVideoCapturing = value;
				if (onlineMode)
					config.Set(key_AnalyzeVideoCapturing, value_AnalyzeVideoCapturing);
			}
		}
		/// <summary>
		/// Int via GetInt, default 4.
		/// </summary>
		public int AnalyzeVideoCapturingAudioSilenceThreshold
		{
			get
			{
				if (onlineMode)
					value_AnalyzeVideoCapturingAudioSilenceThreshold = config.GetInt(key_AnalyzeVideoCapturingAudioSilenceThreshold);
				return value_AnalyzeVideoCapturingAudioSilenceThreshold;
			}
			set
			{
				value_AnalyzeVideoCapturingAudioSilenceThreshold = value;
				if (onlineMode)
					config.Set(key_AnalyzeVideoCapturingAudioSilenceThreshold, value_AnalyzeVideoCapturingAudioSilenceThreshold);
			}
		}
		/// <summary>
		/// String via GetString. Unlike the value-typed fields, its field is null on an online
		/// instance until the first get or set. A null given to the setter is kept in the field
		/// and, online, passed to Set as is.
		/// </summary>
		public string MediaRevocationBaseUrl
		{
			get
			{
				if (onlineMode)
					value_MediaRevocationBaseUrl = config.GetString(key_MediaRevocationBaseUrl);
				return value_MediaRevocationBaseUrl;
			}
			set
			{
				value_MediaRevocationBaseUrl = value;
				if (onlineMode)
					config.Set(key_MediaRevocationBaseUrl, value_MediaRevocationBaseUrl);
			}
		}
		/// <summary>
		/// Int via GetInt, default -1. The getter returns whatever is stored, with no special
		/// handling of negative values here.
		/// </summary>
		public int DebugForceStopPauseAtStart
		{
			get
			{
				if (onlineMode)
					value_DebugForceStopPauseAtStart = config.GetInt(key_DebugForceStopPauseAtStart);
				return value_DebugForceStopPauseAtStart;
			}
			set
			{
				value_DebugForceStopPauseAtStart = value;
				if (onlineMode)
					config.Set(key_DebugForceStopPauseAtStart, value_DebugForceStopPauseAtStart);
			}
		}
		/// <summary>
		/// Bool via Is whose default is true, so on a fresh store this debug flag reads as set.
		/// </summary>
		public bool DebugDisableScreenEnhancements
		{
			get
			{
				if (onlineMode)
					value_DebugDisableScreenEnhancements = config.Is(key_DebugDisableScreenEnhancements);
				return value_DebugDisableScreenEnhancements;
			}
			set
			{
				value_DebugDisableScreenEnhancements = value;
				if (onlineMode)
					config.Set(key_DebugDisableScreenEnhancements, value_DebugDisableScreenEnhancements);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool DebugExtractFrameValue
		{
			get
			{
				if (onlineMode)
					value_DebugExtractFrameValue = config.Is(key_DebugExtractFrameValue);
				return value_DebugExtractFrameValue;
			}
			set
			{
				value_DebugExtractFrameValue = value;
				if (onlineMode)
					config.Set(key_DebugExtractFrameValue, value_DebugExtractFrameValue);
			}
		}
		/// <summary>
		/// Int via GetInt, default 120000, the largest default among the int keys.
		/// </summary>
		public int DebugSynchcronizedVideoEncoderForceStopTimeout
		{
			get
			{
				if (onlineMode)
					value_DebugSynchcronizedVideoEncoderForceStopTimeout = config.GetInt(key_DebugSynchcronizedVideoEncoderForceStopTimeout);
				return value_DebugSynchcronizedVideoEncoderForceStopTimeout;
			}
			set
			{
				value_DebugSynchcronizedVideoEncoderForceStopTimeout = value;
				if (onlineMode)
					config.Set(key_DebugSynchcronizedVideoEncoderForceStopTimeout, value_DebugSynchcronizedVideoEncoderForceStopTimeout);
			}
		}
		/// <summary>
		/// String via GetString, default "normal". The class does not check the value against any
		/// list of allowed strings.
		/// </summary>
		public string CapturePriority
		{
			get
			{
				if (onlineMode)
					value_CapturePriority = config.GetString(key_CapturePriority);
				return value_CapturePriority;
			}
			set
			{
				value_CapturePriority = value;
				if (onlineMode)
					config.Set(key_CapturePriority, value_CapturePriority);
			}
		}
		/// <summary>
		/// First property backed by a USER. key. Bool via Is, default false, handled exactly like
		/// the MACHINE. ones.
		/// </summary>
		public bool FullScreenMode
		{
			get
			{
				if (onlineMode)
					value_FullScreenMode = config.Is(key_FullScreenMode);
				return value_FullScreenMode;
			}
			set
			{
				value_FullScreenMode = value;
				if (onlineMode)
					config.Set(key_FullScreenMode, value_FullScreenMode);
			}
		}
		/// <summary>
		/// Bool via Is, default false, stored under a key separate from FullScreenMode.
		/// </summary>
		public bool DebugFullScreenMode
		{
			get
			{
				if (onlineMode)
					value_DebugFullScreenMode = config.Is(key_DebugFullScreenMode);
				return value_DebugFullScreenMode;
			}
			set
			{
				value_DebugFullScreenMode = value;
				if (onlineMode)
					config.Set(key_DebugFullScreenMode, value_DebugFullScreenMode);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool PerfectAudio
		{
			get
			{
				if (onlineMode)
					value_PerfectAudio = config.Is(key_PerfectAudio);
				return value_PerfectAudio;
			}
			set
			{
				value_PerfectAudio = value;
				if (onlineMode)
					config.Set(key_PerfectAudio, value_PerfectAudio);
			}
		}
		/// <summary>
		/// Int via GetInt, default 3.
		/// </summary>
		public int PerfectAudioRetryCount
		{
			get
			{
				if (onlineMode)
					value_PerfectAudioRetryCount = config.GetInt(key_PerfectAudioRetryCount);
				return value_PerfectAudioRetryCount;
			}
			set
			{
				value_PerfectAudioRetryCount = value;
				if (onlineMode)
					config.Set(key_PerfectAudioRetryCount, value_PerfectAudioRetryCount);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool PerfectAudioForce1XSpeed
		{
			get
			{
				if (onlineMode)
					value_PerfectAudioForce1XSpeed = config.Is(key_PerfectAudioForce1XSpeed);
				return value_PerfectAudioForce1XSpeed;
			}
			set
			{
				value_PerfectAudioForce1XSpeed = value;
				if (onlineMode)
					config.Set(key_PerfectAudioForce1XSpeed, value_PerfectAudioForce1XSpeed);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool AudiobookSplitIntoChapters
		{
			get
			{
				if (onlineMode)
					value_AudiobookSplitIntoChapters = config.Is(key_AudiobookSplitIntoChapters);
				return value_AudiobookSplitIntoChapters;
			}
			set
			{
				value_AudiobookSplitIntoChapters = value;
				if (onlineMode)
					config.Set(key_AudiobookSplitIntoChapters, value_AudiobookSplitIntoChapters);
			}
		}
		/// <summary>
		/// Int via GetInt, default 1800.
		/// </summary>
		public int AudiobookChapterMinDuration
		{
			get
			{
				if (onlineMode)
					value_AudiobookChapterMinDuration = config.GetInt(key_AudiobookChapterMinDuration);
				return value_AudiobookChapterMinDuration;
			}
			set
			{
				value_AudiobookChapterMinDuration = value;
				if (onlineMode)
					config.Set(key_AudiobookChapterMinDuration, value_AudiobookChapterMinDuration);
			}
		}
		/// <summary>
		/// Int via GetInt, default 3.
		/// </summary>
		public int AudiobookChapterSilenceSeparatorMinDuration
		{
			get
			{
				if (onlineMode)
					value_AudiobookChapterSilenceSeparatorMinDuration = config.GetInt(key_AudiobookChapterSilenceSeparatorMinDuration);
				return value_AudiobookChapterSilenceSeparatorMinDuration;
			}
			set
			{
				value_AudiobookChapterSilenceSeparatorMinDuration = value;
				if (onlineMode)
					config.Set(key_AudiobookChapterSilenceSeparatorMinDuration, value_AudiobookChapterSilenceSeparatorMinDuration);
			}
		}
		/// <summary>
		/// Int via GetInt, default 40.
		/// </summary>
		public int AudiobookMinOriginalAudioBitrate
		{
			get
			{
				if (onlineMode)
					value_AudiobookMinOriginalAudioBitrate = config.GetInt(key_AudiobookMinOriginalAudioBitrate);
				return value_AudiobookMinOriginalAudioBitrate;
			}
			set
			{
				value_AudiobookMinOriginalAudioBitrate = value;
				if (onlineMode)
					config.Set(key_AudiobookMinOriginalAudioBitrate, value_AudiobookMinOriginalAudioBitrate);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool CompleteVideoWhenRecordingCanceled
		{
			get
			{
				if (onlineMode)
					value_CompleteVideoWhenRecordingCanceled = config.Is(key_CompleteVideoWhenRecordingCanceled);
				return value_CompleteVideoWhenRecordingCanceled;
			}
			set
			{
				value_CompleteVideoWhenRecordingCanceled = value;
				if (onlineMode)
					config.Set(key_CompleteVideoWhenRecordingCanceled, value_CompleteVideoWhenRecordingCanceled);
			}
		}
		/// <summary>
		/// Bool via Is, default true. It is stored apart from PlayerVolumeLevelInBatchMode, and
		/// nothing in this class ties the two together.
		/// </summary>
		public bool PlayerVolumeLevelInBatchModeEnabled
		{
			get
			{
				if (onlineMode)
					value_PlayerVolumeLevelInBatchModeEnabled = config.Is(key_PlayerVolumeLevelInBatchModeEnabled);
				return value_PlayerVolumeLevelInBatchModeEnabled;
			}
			set
			{
				value_PlayerVolumeLevelInBatchModeEnabled = value;
				if (onlineMode)
					config.Set(key_PlayerVolumeLevelInBatchModeEnabled, value_PlayerVolumeLevelInBatchModeEnabled);
			}
		}
		/// <summary>
		/// Int via GetInt, default 100.
		/// </summary>
		public int PlayerVolumeLevelInBatchMode
		{
			get
			{
				if (onlineMode)
					value_PlayerVolumeLevelInBatchMode = config.GetInt(key_PlayerVolumeLevelInBatchMode);
				return value_PlayerVolumeLevelInBatchMode;
			}
			set
			{
				value_PlayerVolumeLevelInBatchMode = value;
				if (onlineMode)
					config.Set(key_PlayerVolumeLevelInBatchMode, value_PlayerVolumeLevelInBatchMode);
			}
		}
		/// <summary>
		/// Bool via Is, default true, as are the next two FirstTimeBatching flags. Each has its own
		/// key, so setting one leaves the others unchanged.
		/// </summary>
		public bool FirstTimeBatchingWithWmp
		{
			get
			{
				if (onlineMode)
					value_FirstTimeBatchingWithWmp = config.Is(key_FirstTimeBatchingWithWmp);
				return value_FirstTimeBatchingWithWmp;
			}
			set
			{
				value_FirstTimeBatchingWithWmp = value;
				if (onlineMode)
					config.Set(key_FirstTimeBatchingWithWmp, value_FirstTimeBatchingWithWmp);
			}
		}
		/// <summary>
		/// Bool via Is, default true.
		/// </summary>
		public bool FirstTimeBatchingVideoWithItunes
		{
			get
			{
				if (onlineMode)
					value_FirstTimeBatchingVideoWithItunes = config.Is(key_FirstTimeBatchingVideoWithItunes);
				return value_FirstTimeBatchingVideoWithItunes;
			}
			set
			{
				value_FirstTimeBatchingVideoWithItunes = value;
				if (onlineMode)
					config.Set(key_FirstTimeBatchingVideoWithItunes, value_FirstTimeBatchingVideoWithItunes);
			}
		}
		/// <summary>
		/// Bool via Is, default true.
		/// </summary>
		public bool FirstTimeBatchingAudioWithItunes
		{
			get
			{
				if (onlineMode)
					value_FirstTimeBatchingAudioWithItunes = config.Is(key_FirstTimeBatchingAudioWithItunes);
				return value_FirstTimeBatchingAudioWithItunes;
			}
			set
			{
				value_FirstTimeBatchingAudioWithItunes = value;
				if (onlineMode)
					config.Set(key_FirstTimeBatchingAudioWithItunes, value_FirstTimeBatchingAudioWithItunes);
			}
		}
		/// <summary>
		/// Bool via Is, default true.
		/// </summary>
		public bool ShowProtectedVideoConversionWarning
		{
			get
			{
				if (onlineMode)
					value_ShowProtectedVideoConversionWarning = config.Is(key_ShowProtectedVideoConversionWarning);
				return value_ShowProtectedVideoConversionWarning;
			}
			set
			{
				value_ShowProtectedVideoConversionWarning = value;
				if (onlineMode)
					config.Set(key_ShowProtectedVideoConversionWarning, value_ShowProtectedVideoConversionWarning);
			}
		}
		/// <summary>
		/// Bool via Is, default true.
		/// </summary>
		public bool ShowUnregisterFiltersWarning
		{
			get
			{
				if (onlineMode)
					value_ShowUnregisterFiltersWarning = config.Is(key_ShowUnregisterFiltersWarning);
				return value_ShowUnregisterFiltersWarning;
			}
			set
			{
				value_ShowUnregisterFiltersWarning = value;
				if (onlineMode)
					config.Set(key_ShowUnregisterFiltersWarning, value_ShowUnregisterFiltersWarning);
			}
		}
		/// <summary>
		/// Int via GetInt, default 3. With FreeformVideoYOffset 63, FreeformVideoWidth 320 and
		/// FreeformVideoHeight 240, these four keys are read, written and reset one by one, so an
		/// update of only some of them leaves a mix of old and new values.
		/// </summary>
		public int FreeformVideoXOffset
		{
			get
			{
				if (onlineMode)
					value_FreeformVideoXOffset = config.GetInt(key_FreeformVideoXOffset);
				return value_FreeformVideoXOffset;
			}
			set
			{
				value_FreeformVideoXOffset = value;
				if (onlineMode)
					config.Set(key_FreeformVideoXOffset, value_FreeformVideoXOffset);
			}
		}
		/// <summary>
		/// Int via GetInt, default 63.
		/// </summary>
		public int FreeformVideoYOffset
		{
			get
			{
				if (onlineMode)
					value_FreeformVideoYOffset = config.GetInt(key_FreeformVideoYOffset);
				return value_FreeformVideoYOffset;
			}
			set
			{
				value_FreeformVideoYOffset = value;
				if (onlineMode)
					config.Set(key_FreeformVideoYOffset, value_FreeformVideoYOffset);
			}
		}
		/// <summary>
		/// Int via GetInt, default 320.
		/// </summary>
		public int FreeformVideoWidth
		{
			get
			{
				if (onlineMode)
					value_FreeformVideoWidth = config.GetInt(key_FreeformVideoWidth);
				return value_FreeformVideoWidth;
			}
			set
			{
				value_FreeformVideoWidth = value;
				if (onlineMode)
					config.Set(key_FreeformVideoWidth, value_FreeformVideoWidth);
			}
		}
		/// <summary>
		/// Int via GetInt, default 240.
		/// </summary>
		public int FreeformVideoHeight
		{
			get
			{
				if (onlineMode)
					value_FreeformVideoHeight = config.GetInt(key_FreeformVideoHeight);
				return value_FreeformVideoHeight;
			}
			set
			{
				value_FreeformVideoHeight = value;
				if (onlineMode)
					config.Set(key_FreeformVideoHeight, value_FreeformVideoHeight);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool FreeformCaptureFullscreen
		{
			get
			{
				if (onlineMode)
					value_FreeformCaptureFullscreen = config.Is(key_FreeformCaptureFullscreen);
				return value_FreeformCaptureFullscreen;
			}
			set
			{
				value_FreeformCaptureFullscreen = value;
				if (onlineMode)
					config.Set(key_FreeformCaptureFullscreen, value_FreeformCaptureFullscreen);
			}
		}
		/// <summary>
		/// Int via GetInt, default 600.
		/// </summary>
		public int FreeformCaptureStopTimerIntervalMinutes
		{
			get
			{
				if (onlineMode)
					value_FreeformCaptureStopTimerIntervalMinutes = config.GetInt(key_FreeformCaptureStopTimerIntervalMinutes);
				return value_FreeformCaptureStopTimerIntervalMinutes;
			}
			set
			{
				value_FreeformCaptureStopTimerIntervalMinutes = value;
				if (onlineMode)
					config.Set(key_FreeformCaptureStopTimerIntervalMinutes, value_FreeformCaptureStopTimerIntervalMinutes);
			}
		}
		/// <summary>
		/// Int via GetInt, default 60. No relation to FreeformCaptureStopTimerIntervalMinutes is
		/// enforced when either one is set.
		/// </summary>
		public int FreeformCaptureStopTimerMinutes
		{
			get
			{
				if (onlineMode)
					value_FreeformCaptureStopTimerMinutes = config.GetInt(key_FreeformCaptureStopTimerMinutes);
				return value_FreeformCaptureStopTimerMinutes;
			}
			set
			{
				value_FreeformCaptureStopTimerMinutes = value;
				if (onlineMode)
					config.Set(key_FreeformCaptureStopTimerMinutes, value_FreeformCaptureStopTimerMinutes);
			}
		}
		/// <summary>
		/// Bool via Is, default false.
		/// </summary>
		public bool DVDRecorderAvailableOnWin8OrLater
		{
			get
			{
				if (onlineMode)
					value_DVDRecorderAvailableOnWin8OrLater = config.Is(key_DVDRecorderAvailableOnWin8OrLater);
				return value_DVDRecorderAvailableOnWin8OrLater;
			}
			set
			{
				value_DVDRecorderAvailableOnWin8OrLater = value;
				if (onlineMode)
					config.Set(key_DVDRecorderAvailableOnWin8OrLater, value_DVDRecorderAvailableOnWin8OrLater);
			}
		}
		/// <summary>
		/// Double via GetDouble, default 23.98. It is the only property that reads with GetDouble.
		/// </summary>
		public double VideoFPS
		{
			get
			{
				if (onlineMode)
					value_VideoFPS = config.GetDouble(key_VideoFPS);
				return value_VideoFPS;
			}
			set
			{
				value_VideoFPS = value;
				if (onlineMode)
					config.Set(key_VideoFPS, value_VideoFPS);
			}
		}
		/// <summary>
		/// Int via GetInt, default 0, the last of the 45 properties.
		/// </summary>
		public int VideoResolution
		{
			get
			{
				if (onlineMode)
					value_VideoResolution = config.GetInt(key_VideoResolution);
				return value_VideoResolution;
			}
			set
			{
				value_VideoResolution = value;
				if (onlineMode)
					config.Set(key_VideoResolution, value_VideoResolution);
			}
		}

		/// <summary>
		/// Called only from the constructor of offline instances. It fills all 45 fields in one
		/// pass, using the same accessor each property's getter uses online. The snapshot reflects
		/// the store at that moment and is never refreshed afterwards.
		/// </summary>
		private void LoadFromConfig()
		{
			value_CheckAudioFingerprint = config.GetInt(key_CheckAudioFingerprint);
			value_KeepAudioFingerprints = config.Is(key_KeepAudioFingerprints);
			value_ApplyAudioWatermarking = config.Is(key_ApplyAudioWatermarking);
			value_RemoveSilenceAtBeginning = config.Is(key_RemoveSilenceAtBeginning);
			value_VideoBlacknessWhenNoCaptureWindow = config.Is(key_VideoBlacknessWhenNoCaptureWindow);
			value_StartPlaybackTimeout = config.GetInt(key_StartPlaybackTimeout);
			value_TrackPositionResetMillisecs = config.GetInt(key_TrackPositionResetMillisecs);
			value_ITunesMissingSecsAllowedInTrack = config.GetInt(key_ITunesMissingSecsAllowedInTrack);
			value_ITunesMissingSecsAllowedInAudibleTrack = config.GetInt(key_ITunesMissingSecsAllowedInAudibleTrack);
			value_PerfectAudioEndBias = config.GetInt(key_PerfectAudioEndBias);
			value_AnalyzeVideoCapturing = config.Is(key_AnalyzeVideoCapturing);
			value_AnalyzeVideoCapturingAudioSilenceThreshold = config.GetInt(key_AnalyzeVideoCapturingAudioSilenceThreshold);
			value_MediaRevocationBaseUrl = config.GetString(key_MediaRevocationBaseUrl);
			value_DebugForceStopPauseAtStart = config.GetInt(key_DebugForceStopPauseAtStart);
			value_DebugDisableScreenEnhancements = config.Is(key_DebugDisableScreenEnhancements);
			value_DebugExtractFrameValue = config.Is(key_DebugExtractFrameValue);
			value_DebugSynchcronizedVideoEncoderForceStopTimeout = config.GetInt(key_DebugSynchcronizedVideoEncoderForceStopTimeout);
			value_CapturePriority = config.GetString(key_CapturePriority);
			value_FullScreenMode = config.Is(key_FullScreenMode);
			value_DebugFullScreenMode = config.Is(key_DebugFullScreenMode);
			value_PerfectAudio = config.Is(key_PerfectAudio);
			value_PerfectAudioRetryCount = config.GetInt(key_PerfectAudioRetryCount);
			value_PerfectAudioForce1XSpeed = config.Is(key_PerfectAudioForce1XSpeed);
			value_AudiobookSplitIntoChapters = config.Is(key_AudiobookSplitIntoChapters);
			value_AudiobookChapterMinDuration = config.GetInt(key_AudiobookChapterMinDuration);
			value_AudiobookChapterSilenceSeparatorMinDuration = config.GetInt(key_AudiobookChapterSilenceSeparatorMinDuration);
			value_AudiobookMinOriginalAudioBitrate = config.GetInt(key_AudiobookMinOriginalAudioBitrate);
			value_CompleteVideoWhenRecordingCanceled = config.Is(key_CompleteVideoWhenRecordingCanceled);
			value_PlayerVolumeLevelInBatchModeEnabled = config.Is(key_PlayerVolumeLevelInBatchModeEnabled);
			value_PlayerVolumeLevelInBatchMode = config.GetInt(key_PlayerVolumeLevelInBatchMode);
			value_FirstTimeBatchingWithWmp = config.Is(key_FirstTimeBatchingWithWmp);
			value_FirstTimeBatchingVideoWithItunes = config.Is(key_FirstTimeBatchingVideoWithItunes);
			value_FirstTimeBatchingAudioWithItunes = config.Is(key_FirstTimeBatchingAudioWithItunes);
			value_ShowProtectedVideoConversionWarning = config.Is(key_ShowProtectedVideoConversionWarning);
			value_ShowUnregisterFiltersWarning = config.Is(key_ShowUnregisterFiltersWarning);
			value_FreeformVideoXOffset = config.GetInt(key_FreeformVideoXOffset);
			value_FreeformVideoYOffset = config.GetInt(key_FreeformVideoYOffset);
			value_FreeformVideoWidth = config.GetInt(key_FreeformVideoWidth);
			value_FreeformVideoHeight = config.GetInt(key_FreeformVideoHeight);
			value_FreeformCaptureFullscreen = config.Is(key_FreeformCaptureFullscreen);
			value_FreeformCaptureStopTimerIntervalMinutes = config.GetInt(key_FreeformCaptureStopTimerIntervalMinutes);
			value_FreeformCaptureStopTimerMinutes = config.GetInt(key_FreeformCaptureStopTimerMinutes);
			value_DVDRecorderAvailableOnWin8OrLater = config.Is(key_DVDRecorderAvailableOnWin8OrLater);
			value_VideoFPS = config.GetDouble(key_VideoFPS);
			value_VideoResolution = config.GetInt(key_VideoResolution);
		}

		/// <summary>
		/// Writes every field back with Set, in the same key order as LoadFromConfig. On an offline
		/// instance this is the only path from the fields to the store. On an online instance the
		/// fields hold only what was last read or set, and all 45 are written as they stand.
		/// </summary>
		public void SaveToConfig()
		{
			config.Set(key_CheckAudioFingerprint, value_CheckAudioFingerprint);
			config.Set(key_KeepAudioFingerprints, value_KeepAudioFingerprints);
			config.Set(key_ApplyAudioWatermarking, value_ApplyAudioWatermarking);
			config.Set(key_RemoveSilenceAtBeginning, value_RemoveSilenceAtBeginning);
			config.Set(key_VideoBlacknessWhenNoCaptureWindow, value_VideoBlacknessWhenNoCaptureWindow);
			config.Set(key_StartPlaybackTimeout, value_StartPlaybackTimeout);
			config.Set(key_TrackPositionResetMillisecs, value_TrackPositionResetMillisecs);
			config.Set(key_ITunesMissingSecsAllowedInTrack, value_ITunesMissingSecsAllowedInTrack);
			config.Set(key_ITunesMissingSecsAllowedInAudibleTrack, value_ITunesMissingSecsAllowedInAudibleTrack);
			config.Set(key_PerfectAudioEndBias, value_PerfectAudioEndBias);
			config.Set(key_AnalyzeVideoCapturing, value_AnalyzeVideoCapturing);
			config.Set(key_AnalyzeVideoCapturingAudioSilenceThreshold, value_AnalyzeVideoCapturingAudioSilenceThreshold);
			config.Set(key_MediaRevocationBaseUrl, value_MediaRevocationBaseUrl);
			config.Set(key_DebugForceStopPauseAtStart, value_DebugForceStopPauseAtStart);
			config.Set(key_DebugDisableScreenEnhancements, value_DebugDisableScreenEnhancements);
			config.Set(key_DebugExtractFrameValue, value_DebugExtractFrameValue);
			config.Set(key_DebugSynchcronizedVideoEncoderForceStopTimeout, value_DebugSynchcronizedVideoEncoderForceStopTimeout);
			config.Set(key_CapturePriority, value_CapturePriority);
			config.Set(key_FullScreenMode, value_FullScreenMode);
			config.Set(key_DebugFullScreenMode, value_DebugFullScreenMode);
			config.Set(key_PerfectAudio, value_PerfectAudio);
			config.Set(key_PerfectAudioRetryCount, value_PerfectAudioRetryCount);
			config.Set(key_PerfectAudioForce1XSpeed, value_PerfectAudioForce1XSpeed);
			config.Set(key_AudiobookSplitIntoChapters, value_AudiobookSplitIntoChapters);
			config.Set(key_AudiobookChapterMinDuration, value_AudiobookChapterMinDuration);
			config.Set(key_AudiobookChapterSilenceSeparatorMinDuration, value_AudiobookChapterSilenceSeparatorMinDuration);
			config.Set(key_AudiobookMinOriginalAudioBitrate, value_AudiobookMinOriginalAudioBitrate);
			config.Set(key_CompleteVideoWhenRecordingCanceled, value_CompleteVideoWhenRecordingCanceled);
			config.Set(key_PlayerVolumeLevelInBatchModeEnabled, value_PlayerVolumeLevelInBatchModeEnabled);
			config.Set(key_PlayerVolumeLevelInBatchMode, value_PlayerVolumeLevelInBatchMode);
			config.Set(key_FirstTimeBatchingWithWmp, value_FirstTimeBatchingWithWmp);
			config.Set(key_FirstTimeBatchingVideoWithItunes, value_FirstTimeBatchingVideoWithItunes);
			config.Set(key_FirstTimeBatchingAudioWithItunes, value_FirstTimeBatchingAudioWithItunes);
			config.Set(key_ShowProtectedVideoConversionWarning, value_ShowProtectedVideoConversionWarning);
			config.Set(key_ShowUnregisterFiltersWarning, value_ShowUnregisterFiltersWarning);
			config.Set(key_FreeformVideoXOffset, value_FreeformVideoXOffset);
			config.Set(key_FreeformVideoYOffset, value_FreeformVideoYOffset);
			config.Set(key_FreeformVideoWidth, value_FreeformVideoWidth);
			config.Set(key_FreeformVideoHeight, value_FreeformVideoHeight);
			config.Set(key_FreeformCaptureFullscreen, value_FreeformCaptureFullscreen);
			config.Set(key_FreeformCaptureStopTimerIntervalMinutes, value_FreeformCaptureStopTimerIntervalMinutes);
			config.Set(key_FreeformCaptureStopTimerMinutes, value_FreeformCaptureStopTimerMinutes);
			config.Set(key_DVDRecorderAvailableOnWin8OrLater, value_DVDRecorderAvailableOnWin8OrLater);
			config.Set(key_VideoFPS, value_VideoFPS);
			config.Set(key_VideoResolution, value_VideoResolution);
		}

		/// <summary>
		/// Assigns through the properties, not the fields, so the mode decides the effect. For
		/// example, on the static Instance, StartPlaybackTimeout = 60 sets the field and then calls
		/// config.Set with 60 at once. On an offline copy only the field changes until
		/// SaveToConfig. The values mirror RegisterConfigValues literal for literal.
		/// </summary>
		public void ResetToDefaults()
		{
			CheckAudioFingerprint = 0;
			KeepAudioFingerprints = false;
			ApplyAudioWatermarking = false;
			RemoveSilenceAtBeginning = false;
			VideoBlacknessWhenNoCaptureWindow = true;
			StartPlaybackTimeout = 60;
			TrackPositionResetMillisecs = 200;
			ITunesMissingSecsAllowedInTrack = 60;
			ITunesMissingSecsAllowedInAudibleTrack = 1000;
			PerfectAudioEndBias = 300;
			AnalyzeVideoCapturing = false;
			AnalyzeVideoCapturingAudioSilenceThreshold = 4;
			MediaRevocationBaseUrl = "http://media.example/revocation";
			DebugForceStopPauseAtStart = -1;
			DebugDisableScreenEnhancements = true;
			DebugExtractFrameValue = false;
			DebugSynchcronizedVideoEncoderForceStopTimeout = 120000;
			CapturePriority = "normal";
			FullScreenMode = false;
			DebugFullScreenMode = false;
			PerfectAudio = false;
			PerfectAudioRetryCount = 3;
			PerfectAudioForce1XSpeed = false;
			AudiobookSplitIntoChapters = false;
			AudiobookChapterMinDuration = 1800;
			AudiobookChapterSilenceSeparatorMinDuration = 3;
			AudiobookMinOriginalAudioBitrate = 40;
			CompleteVideoWhenRecordingCanceled = false;
			PlayerVolumeLevelInBatchModeEnabled = true;
			PlayerVolumeLevelInBatchMode = 100;
			FirstTimeBatchingWithWmp = true;
			FirstTimeBatchingVideoWithItunes = true;
			FirstTimeBatchingAudioWithItunes = true;
			ShowProtectedVideoConversionWarning = true;
			ShowUnregisterFiltersWarning = true;
			FreeformVideoXOffset = 3;
			FreeformVideoYOffset = 63;
			FreeformVideoWidth = 320;
			FreeformVideoHeight = 240;
			FreeformCaptureFullscreen = false;
			FreeformCaptureStopTimerIntervalMinutes = 600;
			FreeformCaptureStopTimerMinutes = 60;
			DVDRecorderAvailableOnWin8OrLater = false;
			VideoFPS = 23.98;
			VideoResolution = 0;
		}

		/// <summary>
		/// Upper-cased section names gathered by AddMyKey. The set belongs to each instance, so the
		/// static Instance and any offline copy each match keys in IsKeyMine only after
		/// RegisterConfigValues has run on that object.
		/// </summary>
		HashSet<string> mySections = new HashSet<string>();

		/// <summary>
		/// Splits the key with ConfigChangeEventArgs.SplitKey and keeps only the section,
		/// upper-cased so that later matching ignores case. When SplitKey returns false the key
		/// adds nothing, and a repeated section is absorbed by the HashSet.
		/// </summary>
		private void AddMyKey(string key)
		{
			string section, tag;
			if (ConfigChangeEventArgs.SplitKey(key, out section, out tag))
				mySections.Add(section.ToUpper());
		}

		/// <summary>
		/// Decides whether a key falls under one of this object's sections with a case-insensitive
		/// prefix test: both sides are upper-cased and StartsWith compares them. For example, a key
		/// passed as user.tb_capture.videofps becomes USER.TB_CAPTURE.VIDEOFPS and matches any
		/// stored section that is a prefix of it. With mySections empty the result is always false.
		/// </summary>
		public bool IsKeyMine(string key)
		{
			// Returns before ToUpper, which would throw on a null key. An empty key is also
			// rejected here.
			if (string.IsNullOrEmpty(key)) return false;
			string keyUpper = key.ToUpper();
			// Linear scan over the stored sections. The first section that prefixes the
			// upper-cased key returns true, and the order of checking does not affect the result.
			foreach (string section in mySections)
				if (keyUpper.StartsWith(section))
					return true;
			return false;
		}
	}
}
