/*
 * Defines two abstract capture-session bases and the bindable per-item model they work with. The
 * screen-recording base tracks a session state and an auto-stop countdown: the countdown is
 * checked against the recorded duration and a license limit, both supplied by derived classes. The
 * save-all base keeps a short newest-first list of captured items, changed only through the UI
 * dispatcher as streams are created and removed. CaptureCoreItem holds an item's metadata and
 * raises change notifications through UIDelayedNotify. It forwards description and thumbnail
 * changes to an attached display object, and turns buffer and frame-rate statistics into load and
 * variance percentages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Capture;
using CaptureCore;
using GlobalPlayer;
using log4net;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
	/// <summary>
	/// Base for screen-recording sessions; derived classes supply detection, the recorded duration,
	/// the license limit and the reaction to state changes.
	/// </summary>
	public abstract class IRecordScreenVideoSession : VideoSession
	{
		/// <summary>
		/// Only On makes HasRecordingReachedMaxDuration enforce the user limit; Off and Editing
		/// just drive the visual state.
		/// </summary>
		private enum TimerVisualState
		{
			Off=0,
			Editing,
			On
		}

		public bool IsManualRecordingSession { get; private set; }

		/// <summary>
		/// Just the inverse of WaitForSound, which the constructor sets to autoDetectVideo, so a
		/// manual session starts in tutorial mode; WaitForSound stays settable later.
		/// </summary>
		public bool IsTutorialMode
		{
			get { return !WaitForSound; }
		}
		public bool WaitForSound { get; set; }
		
		/// <summary>
		/// An absolute recorded-duration second, not a span: activateAutoStopTimer sets it to the
		/// duration at activation plus the countdown.
		/// </summary>
		private int _recordingMaxDurationSecByUser;

		/// <summary>
		/// Checks the license limit first, then the user timer, and refreshes the countdown as a
		/// side effect. Example: activated at 100 s with 60 minutes gives a limit of 3700; at 3000
		/// s the remaining time becomes 700; only above 3700 does it return true, because both
		/// checks use a strict greater-than.
		/// </summary>
		public virtual bool HasRecordingReachedMaxDuration()
		{
			int current_duration = getCaptureRecordedDuration();
			int max_duration_by_license = getMaxRecordingDurationByLicense();

			if (max_duration_by_license != -1 && current_duration > max_duration_by_license)	// -1: no limit for this license
				return true;
			
			if (IsAutoStopTimer_On)
			{
				if (current_duration > _recordingMaxDurationSecByUser)
					return true;

				// Reached only while the limit has not been passed, so the remaining time written
				// here never drops below zero.
				AutoStopTimeRemainedInSeconds = _recordingMaxDurationSecByUser - current_duration;
			}

			return false;
		}

		private int autoStopTimeRemainedInSeconds;
		/// <summary>
		/// Minutes are not wrapped into hours: 700 seconds gives "11:40" and 3600 gives "60:00".
		/// </summary>
		public string AutoStopFormattedTime
		{
			get
			{
				return string.Format("{0:00}:{1:00}", autoStopTimeRemainedInSeconds/60, autoStopTimeRemainedInSeconds % 60);
			}
		}

		public int AutoStopTimeRemainedInSeconds
		{
			get { return autoStopTimeRemainedInSeconds; }
			// Also notifies AutoStopFormattedTime so a binding on the formatted text refreshes
			// with the number.
			set { SetAndNotify(ref autoStopTimeRemainedInSeconds, value, "AutoStopTimeRemainedInSeconds", "AutoStopFormattedTime"); }
		}

		/// <summary>
		/// The default of 60 minutes is restored by resetRecordScreenVideoSession.
		/// </summary>
		private int autoStopRecordingInMinutes = 60;
		public int AutoStopRecordingInMinutes
		{
			get { return autoStopRecordingInMinutes; }
			set { SetAndNotify(ref autoStopRecordingInMinutes, value, "AutoStopRecordingInMinutes"); }
		}

		private TimerVisualState	internalTimerState;
		/// <summary>
		/// The three IsAutoStopTimer_ flags are computed, so they are notified here, and only when
		/// the state actually changes.
		/// </summary>
		private TimerVisualState InternalTimerState
		{
			get { return internalTimerState;}
			set
			{
				if (SetAndNotify(ref internalTimerState, value, "InternalTimerState"))
				{
					Notify("IsAutoStopTimer_Off");
					Notify("IsAutoStopTimer_Editing");
					Notify("IsAutoStopTimer_On");
				}
			}
		}

		public virtual bool IsAutoStopTimer_Off { get { return internalTimerState == TimerVisualState.Off; } }
		public virtual bool IsAutoStopTimer_Editing { get { return internalTimerState == TimerVisualState.Editing; } }
		public virtual bool IsAutoStopTimer_On { get { return internalTimerState == TimerVisualState.On; } }

		/// <summary>
		/// Editing keeps any stored limit, but HasRecordingReachedMaxDuration ignores it until the
		/// timer is On again.
		/// </summary>
		public void editAutoStopTimer()
		{
			InternalTimerState = TimerVisualState.Editing;
		}

		/// <summary>
		/// Zero or negative minutes leave the state as it is, for example still Editing. The
		/// countdown is set before the limit because the limit is computed from it.
		/// </summary>
		public void activateAutoStopTimer()
		{
			if (AutoStopRecordingInMinutes > 0)
			{
				AutoStopTimeRemainedInSeconds = AutoStopRecordingInMinutes * 60;
				_recordingMaxDurationSecByUser = getCaptureRecordedDuration() + AutoStopTimeRemainedInSeconds;
				InternalTimerState = TimerVisualState.On;
			}
		}

		public void cancelAutoStopTimer()
		{
			InternalTimerState = TimerVisualState.Off;
		}


		/// <summary>
		///	state of video recording session
		/// </summary>

		private RecordScreenVideoSessionState state;
		/// <summary>
		/// Raises a notification for each IsState_ flag and runs onStateChanged only on a real
		/// change; setting the same state again does neither.
		/// </summary>
		public RecordScreenVideoSessionState State
		{
			get { return state; }
			set
			{
				if (SetAndNotify(ref state, value, "State"))
				{
					Notify("IsState_Init");
					Notify("IsState_AutoSetup");
					Notify("IsState_ManualSetup");
					Notify("IsState_Detecting");
					Notify("IsState_Recording");
					Notify("IsState_Finalizing");
					Notify("IsState_Cleanup");
					onStateChanged();
				}
			}
		}

		/// <summary>
		///	to be overriden in derived class
		/// </summary>

		public virtual double MaxStickerWindowHeight {get {return 96;}}

		public virtual bool IsState_Init { get { return state == RecordScreenVideoSessionState.Init; } }
		public virtual bool IsState_AutoSetup { get { return state == RecordScreenVideoSessionState.AutoSetup; } }
		public virtual bool IsState_ManualSetup { get { return state == RecordScreenVideoSessionState.ManualSetup; } }
		public virtual bool IsState_Detecting { get { return state == RecordScreenVideoSessionState.Detecting; } }
		public virtual bool IsState_Recording { get { return state == RecordScreenVideoSessionState.Recording; } }
		public virtual bool IsState_Finalizing { get { return state == RecordScreenVideoSessionState.Finalizing; } }
		public virtual bool IsState_Cleanup { get { return state == RecordScreenVideoSessionState.Cleanup; } }

		public abstract void SetVideoDetectionMinTop(int value);
		public abstract void SetVideoDetectionMinLeft(int value);
		public abstract bool DetectVideo();
		public abstract bool HasDetectedPlayback();
		public abstract bool HasRecordingStalled();
		public abstract bool IsRecording();

		protected abstract int getCaptureRecordedDuration();
		protected abstract int getMaxRecordingDurationByLicense();
		protected abstract void onStateChanged();

		/// <summary>
		/// If the state is not already Init, setting it runs the derived onStateChanged hook in the
		/// middle of this reset, before Item and the timer are cleared.
		/// </summary>
		protected void resetRecordScreenVideoSession()
		{
			State = RecordScreenVideoSessionState.Init;
			Item = null;
			InternalTimerState = TimerVisualState.Off;
			AutoStopRecordingInMinutes = 60;
			AutoStopTimeRemainedInSeconds = 0;
			_recordingMaxDurationSecByUser = 0;
		}

		private CapturedItem capturedItem;
		public CapturedItem Item
		{
			get { return capturedItem; }
			protected set { SetAndNotify(ref capturedItem, value, "Item"); }
		}

		public IRecordScreenVideoSticker Sticker { get; protected set; }

		/// <summary>
		/// autoDetectVideo selects the Auto or Manual session method and sets the initial
		/// WaitForSound and IsManualRecordingSession values.
		/// </summary>
		public IRecordScreenVideoSession(ICaptureDataModel dataModel, bool autoDetectVideo)
			: base(dataModel, autoDetectVideo ? CaptureSessionMethod.RecordScreenVideo_Auto : CaptureSessionMethod.RecordScreenVideo_Manual, CaptureFeature.RecordScreenVideo)
		{
			Sticker = null;
			IsManualRecordingSession = !autoDetectVideo;
			WaitForSound = autoDetectVideo;
		}

		/// <summary>
		/// Kept private; callers subscribe and unsubscribe in pairs through addVideoDetectionEvents
		/// and removeVideoDetectionEvents.
		/// </summary>
		private event Action eventVideoDetectionStarted;
		private event Action eventVideoDetectionEnded;

		public void addVideoDetectionEvents(Action videoDetectionStarted, Action videoDetectionEnded)
		{
			eventVideoDetectionStarted += videoDetectionStarted;
			eventVideoDetectionEnded += videoDetectionEnded;
		}

		public void removeVideoDetectionEvents(Action videoDetectionStarted, Action videoDetectionEnded)
		{
			eventVideoDetectionStarted -= videoDetectionStarted;
			eventVideoDetectionEnded -= videoDetectionEnded;
		}

		/// <summary>
		/// Handlers run later on the UI dispatcher, not on the calling thread; nothing is queued
		/// when no handler is subscribed at call time.
		/// </summary>
		public void VideoDetectionStarted()
		{
			if (eventVideoDetectionStarted != null)
			{
				UIDispatcher.BeginInvoke(() => eventVideoDetectionStarted());
			}
		}

		public void VideoDetectionEnded()
		{
			if (eventVideoDetectionEnded != null)
			{
				UIDispatcher.BeginInvoke(() => eventVideoDetectionEnded());
			}
		}
	}

	/// <summary>
	/// Base for save-all sessions; it mirrors created and removed streams into CapturedItems, which
	/// is capped at keepLastItemCount entries.
	/// </summary>
	public abstract class ISaveAllVideoSession : VideoSession
	{
		public ISaveAllVideoSession(ICaptureDataModel dataModel)
			: base(dataModel, CaptureSessionMethod.SaveAll, CaptureFeature.SaveAll)
		{
			CapturedItems = new ObservableCollection<CapturedItem>();
		}

		public ObservableCollection<CapturedItem> CapturedItems { get; private set; }

		/// <summary>
		/// Drops the held-back successful item as well as the list, so nothing from an earlier
		/// session stays visible.
		/// </summary>
		public void resetSession()
		{
			_lastSuccessfull = null;
			CapturedItems.Clear();
			UpdateProps();
		}

        /// <summary>
        /// Turns on automatic video download and empties the list before the base class starts the
        /// session.
        /// </summary>
        public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
		{
			_dataModel.VideoDataModel.setAutoDownloadVideo(true);

			resetSession();

			return base.startCaptureSession(sessionInfo, runConfigurationWizard);
		}

		/// <summary>
		/// True only when a queued-mode object exists and reports it has started.
		/// </summary>
		public bool IsQueuedMode
		{
			get
			{
				return DataModel.VideoDataModel.QueuedMode != null && DataModel.VideoDataModel.QueuedMode.IsStarted;
			}
		}

		/// <summary>
		/// The base handling runs first on the calling thread; the list change is queued to the UI
		/// dispatcher because CapturedItems is an observable collection.
		/// </summary>
		public override void OnStreamCreated(CapturedItem item)
		{
			base.OnStreamCreated(item);

			UIDispatcher.BeginInvoke(() => addCapturedItem(item));
		}

		public override void OnStreamRemoved(CapturedItem item)
		{
			base.OnStreamRemoved(item);

			UIDispatcher.BeginInvoke(() => removeCapturedItem(item));
		}

		/// <summary>
		/// Upper bound on CapturedItems; addCapturedItem drops the oldest entry to stay within it.
		/// </summary>
		private static readonly int keepLastItemCount = 5;
		/// <summary>
		/// A finished item kept on screen while it is the only entry; it is removed on the next add
		/// or reset.
		/// </summary>
		private CapturedItem _lastSuccessfull;
		
		/// <summary>
		/// The newest item goes to index 0. With five entries already present, the last (oldest)
		/// one is removed before the insert. The held-back item is removed first so it does not
		/// count toward the cap. An item already in the list is not inserted again but still
		/// becomes PerformanceInfo.
		/// </summary>
		private void addCapturedItem(CapturedItem item)
		{
			if (_lastSuccessfull != null)
			{
				CapturedItems.Remove(_lastSuccessfull);
				_lastSuccessfull = null;
			}

			if (!CapturedItems.Contains(item))
			{
				if (CapturedItems.Count >= keepLastItemCount)
					CapturedItems.RemoveAt(CapturedItems.Count - 1);

				CapturedItems.Insert(0, item);
			}

			PerformanceInfo = item.CoreItem;

			UpdateProps();
		}

		/// <summary>
		/// If the removed item fed PerformanceInfo, the newest remaining item takes over, or null
		/// when the list is empty.
		/// </summary>
		private void removeCapturedItem(CapturedItem item)
		{
			CapturedItems.Remove(item);

			if (PerformanceInfo == item.CoreItem)
			{
				PerformanceInfo = CapturedItems.Count > 0 ? CapturedItems[0].CoreItem : null;
			}

			UpdateProps();
		}

		/// <summary>
		/// HasItems is recomputed after every list change and simply mirrors a non-empty list.
		/// </summary>
		private void UpdateProps()
		{
			HasItems = CapturedItems.Count > 0;
		}

		/// <summary>
		/// Queued on the dispatcher, so it runs after list updates that were queued earlier.
		/// </summary>
		protected void DelayedRemoveItem(CapturedItem item)
		{
			UIDispatcher.BeginInvoke(() => onDelayedRemoveItem(item));
		}

		private void onDelayedRemoveItem(CapturedItem item)
		{
			// Holds back only a non-failed item that is the sole entry; a failed item, or any item
			// while others remain, is removed at once.
			if (item.TormeraItem.ActivityState != SolneTor.ActivityStateType.Failed && CapturedItems.Count == 1)
			{
				_lastSuccessfull = item;	// keep last successfull to view (burn the container if next is added or the session is reset)
				return;
			}

			removeCapturedItem(item);
		}
	}
}

namespace CaptureCore
{
	/// <summary>
	/// Per-item model shared by capture and UI: most setters change the field and notify only when
	/// the value differs.
	/// </summary>
	public class CaptureCoreItem :  BindableObject, ICaptureCoreItem
	{
		/// <summary>
		/// Built with the Web source type and exposed through ItemData4PPQ.
		/// </summary>
		public SolneTor.TormeraItemData tormeraItemData = new SolneTor.TormeraItemData(SolneTor.SourceType.Web);
		public SolneTor.TormeraItemData ItemData4PPQ { get { return tormeraItemData; } }

		/// <summary>
		/// Receives the display object too when setItemDisplayData is called.
		/// </summary>
		private CaptureCoreItemTags tags = new CaptureCoreItemTags();

		#region common members

		private int metaWebId;
		public int MetaWebId { get { return metaWebId; } }

		public int StreamingProcessId { get; set; }
		public string SessionId { get; set; }

		public double CreationTime { get; set; }

		private bool hasSplitCandidate;
		public bool HasSplitCandidate
		{
			get { return hasSplitCandidate; }
			set
			{
				if (hasSplitCandidate != value)
				{
					hasSplitCandidate = value;
					UIDelayedNotify("HasSplitCandidate");
				}
			}
		}

		private bool isTagged;
		public bool IsTagged
		{
			get { return isTagged; }
			set
			{
				if (isTagged != value)
				{
					isTagged = value;
					UIDelayedNotify("IsTagged");
				}
			}
		}

		public TagsSource TagsSource { get; set; }
		public ICaptureCoreItemTags Tags { get { return tags; } }
		public bool HasUserTags { get; set; }

		public string FilePath { get; set; }
		public string BackupFilePath {get; set; }
		/// <summary>
		/// A non-empty backup path takes priority; otherwise FilePath is returned, even if that is
		/// empty.
		/// </summary>
		public string GetFilePathForJoining()
		{
			if (string.IsNullOrEmpty(BackupFilePath))
				return FilePath;
			return BackupFilePath;
		}

		public string FileName { get; set; }

		/// <summary>
		/// Counts soundcard and screen capture only; video hooking and web capture do not make an
		/// item hard-captured.
		/// </summary>
		public bool IsHardCaptured	{ get { return IsSoundcardCaptured || IsScreenCaptured; } }

		public bool IsSoundcardCaptured { get; set; }
		public bool IsScreenCaptured { get; set; }
		public bool IsVideoHookingCaptured { get; set; }
		public bool IsWebCaptured { get; set; }

		/// <summary>
		/// True only for a web-captured item that is also a video.
		/// </summary>
		public bool IsRadioRipVideo { get { return IsWebCaptured && IsVideo; } }

		private bool videoHookingStreamDestroyed;
		/// <summary>
		/// On a change, besides the notification, the delegate is called synchronously on the
		/// setting thread. Setting this flag also affects what IsNoMoreAvailable returns.
		/// </summary>
		public bool VideoHookingStreamDestroyed
		{
			get { return videoHookingStreamDestroyed; }
			set
			{
				if (videoHookingStreamDestroyed != value)
				{
					videoHookingStreamDestroyed = value;

					UIDelayedNotify("VideoHookingStreamDestroyed");

					if (VideoHookingStreamDestroyed_PropertyChanged != null)
						VideoHookingStreamDestroyed_PropertyChanged();
				}
			}
		}

		private bool isNoMoreAvailable;
		public bool IsNoMoreAvailable
		{
			// While the hooked stream is destroyed this reads true whatever the own field holds.
			// The setter notifies only when its own field changes, not when the destroyed flag
			// does.
			get { return isNoMoreAvailable || videoHookingStreamDestroyed; }
			set
			{
				if (isNoMoreAvailable != value)
				{
					isNoMoreAvailable = value;
					UIDelayedNotify("IsNoMoreAvailable");
				}
			}
		}

		public VideoHookingStreamDestroyed_PropertyChangedDelegate VideoHookingStreamDestroyed_PropertyChanged { get; set; }


		public bool IsStreamRecordingContinuous { get; set; }
		public bool IsAudiobook { get; set; }
		public bool IsEncrypted { get; set; }

		private bool isVideo;
		public bool IsVideo
		{
			get { return isVideo; }
			set
			{
				if (isVideo != value)
				{
					isVideo = value;
					UIDelayedNotify("IsVideo");
				}
			}
		}

		private string appName = string.Empty;
		public string AppName
		{
			get { return appName; }
			set
			{
				if (appName != value)
				{
					appName = value;
					UIDelayedNotify("AppName");
				}
			}
		}

		public string AppMainProcessName { get; set; }

		private string name = string.Empty;
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					UIDelayedNotify("Name");
				}
			}
		}

		private string description = string.Empty;
		public string Description
		{
			get { return description; }
			// The new description is also copied to the attached display object's Headline on the
			// UI dispatcher.
			set
			{
				if (description != value)
				{
					description = value;
					UIDelayedNotify("Description");

					if (attachedItemDisplayData != null)
						UIDispatcher.Dispatcher.BeginInvoke
						(
							new Action(() => { attachedItemDisplayData.Headline = value; })
						);
				}
			}
		}
		public bool HasUserDescription { get; set; }

		private string domain = string.Empty;
		public string Domain
		{
			get { return domain; }
            // Always copies to DomainInfo, which raises the notification; Domain itself never
            // notifies.
            set
            {
                domain = value;
                DomainInfo = domain;
            }
		}

		private string domainInfo = string.Empty;
		public string DomainInfo
		{
			get { return domainInfo; }
			set
			{
				if (domainInfo != value)
				{
					domainInfo = value;
					UIDelayedNotify("DomainInfo");
				}
			}
		}

		/// <summary>
		/// Defaults to the construction time until set.
		/// </summary>
		private DateTime recTime = DateTime.Now;
		public DateTime RecTime
		{
			get { return recTime; }
			set
			{
				if (recTime != value)
				{
					recTime = value;
					UIDelayedNotify("RecTime");
				}
			}
		}
		public long DownloadTotalSize { get; set; }

		private double comparableSizeInfo;
		public double ComparableSizeInfo
		{
			get { return comparableSizeInfo; }
			set
			{
				if (comparableSizeInfo != value)
				{
					comparableSizeInfo = value;
					UIDelayedNotify("ComparableSizeInfo");
				}
			}
		}

		private string sizeInfo;
		public string SizeInfo
		{
			get { return sizeInfo; }
			set
			{
				if (sizeInfo != value)
				{
					sizeInfo = value;
					UIDelayedNotify("SizeInfo");
				}
			}
		}

		private string frameRateFps;
		public string FrameRateFps
		{
			get { return frameRateFps; }
			set
			{
				if (frameRateFps != value)
				{
					frameRateFps = value;
					UIDelayedNotify("FrameRateFps");
				}
			}
		}

		private int variancePercentage;
		public int VariancePercentage
		{
			get { return variancePercentage; }
			set
			{
				if (variancePercentage != value)
				{
					variancePercentage = value;
					UIDelayedNotify("VariancePercentage");
				}
			}
		}

		public long TotalCompleted { get; set; }

		private string totalCompletedInfo = string.Empty;
		public string TotalCompletedInfo
		{
			get { return totalCompletedInfo; }
			set
			{
				if (totalCompletedInfo != value)
				{
					totalCompletedInfo = value;
					UIDelayedNotify("TotalCompletedInfo");
				}
			}
		}

		public RegularStats RegularStats = new RegularStats();

		private bool hasRecordedDuration;
		public bool HasRecordedDuration
		{
			get { return hasRecordedDuration; }
			set
			{
				if (hasRecordedDuration != value)
				{
					hasRecordedDuration = value;
					UIDelayedNotify("HasRecordedDuration");
				}
			}
		}

		private long recordedDuration;
		public long RecordedDuration
		{
			get { return recordedDuration; }
			set
			{
				if (recordedDuration != value)
				{
					recordedDuration = value;
					UIDelayedNotify("RecordedDuration");
				}
			}
		}
		public string DownloadUrl { get; set; }

		public string DownloadUrlExtraData { get; set; }

		public string RRPartsFilePath {get; set; }

		public bool UrlNeedsResolving { get; set; }
		public bool PromptUserWhenUrlResolvingFails { get; set; }


		public string SessionName { get; set; }

		private string videoFrameSize = string.Empty;
		public string VideoFrameSize
		{
			get { return videoFrameSize; }
			set
			{
				if (videoFrameSize != value)
				{
					videoFrameSize = value;
					UIDelayedNotify("VideoFrameSize");
				}
			}
		}

		public bool HasAppliedSessionTags { get; set; }

		private BitmapSource previewThumbnail;
		public BitmapSource PreviewThumbnail
		{
			get { return previewThumbnail; }
			// Copied to the display object's PrimaryPicture on the dispatcher.
			// PreviewLiveThumbnail writes the same picture, so whichever update is queued last is
			// shown.
			set
			{
				if (previewThumbnail != value)
				{
					previewThumbnail = value;

					UIDelayedNotify("PreviewThumbnail");

					if (attachedItemDisplayData != null)
						UIDispatcher.Dispatcher.BeginInvoke
						(
							new Action(() => { attachedItemDisplayData.PrimaryPicture = value; })
						);
				}
			}
		}

		private BitmapSource previewLiveThumbnail;
		public BitmapSource PreviewLiveThumbnail
		{
			get { return previewLiveThumbnail; }
			set
			{
				if (previewLiveThumbnail != value)
				{
					previewLiveThumbnail = value;

					UIDelayedNotify("PreviewLiveThumbnail");

					if (attachedItemDisplayData != null)
						UIDispatcher.Dispatcher.BeginInvoke
						(
							new Action(() => { attachedItemDisplayData.PrimaryPicture = value; })
						);
				}
			}
		}

		public string PreviewThumbnailFilePath { get; set; }

		public ExtractPreviewThumbnailFromFileDelegate ExtractPreviewThumbnailFromFile { get; set; }

		private bool isVideoWindowValid; // preview can live
		public bool IsVideoWindowValid
		{
			get { return isVideoWindowValid; }
			set
			{
				if (isVideoWindowValid != value)
				{
					isVideoWindowValid = value;
					UIDelayedNotify("IsVideoWindowValid");
				}
			}
		}

		public string AppMainWindowTitle { get; set; }

		private bool isEditMode;
		/// <summary>
		/// Stored without any notification, unlike most properties here.
		/// </summary>
		public bool IsEditMode
		{
			get { return isEditMode; }
			set
			{
				isEditMode = value;
			}
		}
		
		public string SiteHintName { get; set; }

		public string SiteHintSourceKey { get; set; }
		/// <summary>
		/// An alias that reads and writes SiteHintSourceKey.
		/// </summary>
		public string SourceKey { get { return SiteHintSourceKey; } set { SiteHintSourceKey = value; } }
		public string TormeraItemInfoKey { get; set; }
		public string PluginName { get; set; }
		public bool ToBeSkipped { get; set; }

		public MovieNameQuality MovieNameQuality { get; set; }
		public bool AlreadySearchedMovieTags { get; set; }

		#endregion

		#region recording gui feedback 

		private bool isFrameRateDifferentThenInOptions;
		/// <summary>
		/// True by default; only hideFrameRateDifferentThenInOptionsHint clears it, and Reset does
		/// not restore it.
		/// </summary>
		private bool showFrameRateDifferentThenInOptionsHint = true;


		public VideoCaptureStatus VideoCaptureStatus { get; set; }

		public IVideoRecordingFeedback InstantVideoRecordingFeedback { get; set; }

		private IVideoRecordingFeedback videoRecordingFeedback;
		public IVideoRecordingFeedback VideoRecordingFeedback
		{
			get { return videoRecordingFeedback; }
			private set
			{
				if (videoRecordingFeedback != value)
				{
					videoRecordingFeedback = value;
					UIDelayedNotify("VideoRecordingFeedback");
				}
			}
		}
		
		private bool hasPerformanceIssue;
		public bool HasPerformanceIssue
		{
			get { return hasPerformanceIssue; }
			set 
			{
				if (hasPerformanceIssue != value)
				{
					hasPerformanceIssue = value;
					UIDelayedNotify("HasPerformanceIssue");
				}
			}
		}

		private int systemLoad;
		public int SystemLoad
		{
			get { return systemLoad; }
			set
			{
				if (systemLoad != value)
				{
					systemLoad = value;
					UIDelayedNotify("SystemLoad");
				}
			}
		}
		 
		private bool hasEncodingError;
		public bool HasEncodingError
		{
			get { return hasEncodingError; }
			set
			{
				if (hasEncodingError != value)
				{
					hasEncodingError = value;
					UIDelayedNotify("HasEncodingError");
				}
			}

		}

		public ObservableCollection<double> SystemLoadValues { get; protected set; }
		public ObservableCollection<double> VideoHookingFpsChanges { get; protected set; }
		public ObservableCollection<double> VideoHookingBufferFillState { get; protected set; }

		#endregion

		public bool IsHighlightedSoundcardCaptureAdvertisement
		{
			get { return isHighlightedSoundcardCaptureAdvertisement; }
			set
			{
				if (isHighlightedSoundcardCaptureAdvertisement != value)
				{
					isHighlightedSoundcardCaptureAdvertisement = value;
					UIDelayedNotify("IsHighlightedSoundcardCaptureAdvertisement");
				}
			}
		}

		private bool isHighlightedSoundcardCaptureAdvertisement;

		public bool IsHighlightedVideoCaptureAdvertisement
		{
			get { return isHighlightedVideoCaptureAdvertisement; }
			set
			{
				if (isHighlightedVideoCaptureAdvertisement != value)
				{
					isHighlightedVideoCaptureAdvertisement = value;
					UIDelayedNotify("IsHighlightedVideoCaptureAdvertisement");
				}
			}
		}

		private bool isHighlightedVideoCaptureAdvertisement;

		private Dictionary<string, string> _debugInfo;
		public Dictionary<string, string> DebugInfo
		{
			get { return _debugInfo; }
			set { SetAndNotify(ref _debugInfo, value, "DebugInfo"); }
		}

		private SolneTor.ItemDisplayData attachedItemDisplayData;
		/// <summary>
		/// The item must not be null. The current description and thumbnail are copied
		/// synchronously here, while later changes are sent through the dispatcher.
		/// </summary>
		public void setItemDisplayData(SolneTor.ItemDisplayData item)
		{
			attachedItemDisplayData = item;
			tags.setItemDisplayData(attachedItemDisplayData);
			attachedItemDisplayData.Headline = Description;
			attachedItemDisplayData.PrimaryPicture = PreviewThumbnail;
		}
		/// <summary>
		/// Ignored when no display object is attached.
		/// </summary>
		public void setItemDisplayPreview(BitmapSource image)
		{
			if (attachedItemDisplayData != null)
				UIDispatcher.Dispatcher.BeginInvoke
				(
					new Action(() => { attachedItemDisplayData.PrimaryPicture = image; })
				);
		}

		/// <summary>
		/// isVideo is written to the field directly, so no notification is raised for it; most
		/// other defaults go through their setters.
		/// </summary>
		public CaptureCoreItem(int id)
		{
			metaWebId = id;

			StreamingProcessId = -1;
			SessionId = string.Empty;
			SiteHintSourceKey = string.Empty;

			CreationTime = 0;

			TotalCompleted = 0;
			DownloadTotalSize = 0;
			ComparableSizeInfo = 0;
			SizeInfo = String.Empty;
			BackupFilePath = string.Empty;

			IsStreamRecordingContinuous = false;
			IsAudiobook = false;
			TagsSource = TagsSource.RADIO;

			UrlNeedsResolving = false;
			PromptUserWhenUrlResolvingFails = true;

			HasUserTags = false;
			HasUserDescription = false;

			IsScreenCaptured = IsVideoHookingCaptured = IsSoundcardCaptured = IsWebCaptured = false;
			VideoHookingStreamDestroyed = false;
			IsNoMoreAvailable = false;

			isVideo = false;

			HasAppliedSessionTags = false;

			AppMainProcessName = string.Empty;
			VideoFrameSize = string.Empty;

			InstantVideoRecordingFeedback = new VideoRecordingFeedback();
			VideoRecordingFeedback = new VideoRecordingFeedback();
			HasSplitCandidate = false;

			SystemLoadValues = new ObservableCollection<double>();
			VideoHookingFpsChanges = new ObservableCollection<double>();
			VideoHookingBufferFillState = new ObservableCollection<double>();

			NewItemStats = new Dictionary<string, string>();
			FinishedItemStats = new Dictionary<string, string>();

			MovieNameQuality = MovieNameQuality.Bad;
			AlreadySearchedMovieTags = false;
		}

		public Dictionary<string, string> NewItemStats { get; protected set; }
		public Dictionary<string, string> FinishedItemStats { get; protected set; }

		/// <summary>
		/// Clears progress, size, duration, thumbnail and feedback state for a new attempt.
		/// Identity, capture flags, tags and names are kept.
		/// </summary>
		public void Reset()
		{
			TotalCompleted = 0;
			DownloadTotalSize = 0;
			ComparableSizeInfo = 0;
			SizeInfo = string.Empty;
			BackupFilePath = string.Empty;

			UrlNeedsResolving = false;

			HasRecordedDuration = false;
			RecordedDuration = 0;
			HasPerformanceIssue = false;

			PreviewThumbnail = null;

			InstantVideoRecordingFeedback = new VideoRecordingFeedback();
			VideoRecordingFeedback = new VideoRecordingFeedback();
		}

		/// <summary>
		/// Tolerance of 0.02 fps: 29.97 and 29.98 match, 25 and 24.97 do not.
		/// </summary>
		public static bool matchFrameRates(double fr1, double fr2)
		{
			return Math.Abs(fr1 - fr2) <= 0.02;
		}

		/// <summary>
		/// The final load is the largest of the buffer percentage and each extra load parameter; it
		/// is stored, added to the history and passed to the stats.
		/// </summary>
		public void UpdateSystemLoad(VideoCaptureStatus status)
		{
			// Load from buffer occupancy above a reserve of (int)(2*fps-1) buffers, as a
			// percentage of the buffers beyond it. Example: fps 25 gives a reserve of 49; with 149
			// buffers and 99 in use, (99-49)*100/100 = 50. Occupancy at or below the reserve reads
			// 0, also when there are no buffers beyond the reserve.
			int usedBuffersPercent = (int)((Math.Max(status.allVideoBuffers - status.freeVideoBuffers, (int)(2.0 * OptionsFrameRate - 1))
											- (int)(2.0 * OptionsFrameRate - 1.0)) * 100.0 / (status.allVideoBuffers - (int)(2.0 * OptionsFrameRate - 1)));
			if (status.allVideoBuffers <= (int)(2.0 * OptionsFrameRate - 1)) usedBuffersPercent = 0;	// no buffers beyond the reserve: 0/0 would give NaN

			// Example: a buffer value of 50 with extra parameters 30 and 70 gives a load of 70.
			int systemLoad = usedBuffersPercent;

			var load_parameters = DebugInfoRetriever.Instance.GetSystemLoadParameters();

			foreach (var otherLoad in load_parameters.Values)
			{
				if (otherLoad > systemLoad)
					systemLoad = otherLoad;
			}

			SystemLoad = systemLoad;

			// Each call appends one sample to the history.
			SystemLoadValues.Add(systemLoad);
			Notify("SystemLoadValues");

			// The stats receive both the raw buffer percentage and the final maximum.
			RegularStats.Update_SystemLoad(usedBuffersPercent, load_parameters, systemLoad);
		}

		/// <summary>
		/// The variance is capped at 50 and scaled to 0–100. Buffer pressure is 0 at 50% or more
		/// free buffers, 100 at 0% free, and linear in between. Pressure is then blended in:
		/// example var 20 gives 40, and 30% free gives pressure 40, so 0.6 × 40 + 40 = 64.
		/// </summary>
		public void onVideoHookingFpsChanges(double @var, double frameRate, double optionsFrameRate)
		{

			double real_variance = Math.Min(@var, 50.0) * 100.0 / 50.0;

			int bufferPressure = Math.Max(Math.Min((50 - VideoRecordingFeedback.VideoBuffer_FreeBuffersPercent) * 2, 100), 0);

			real_variance = ((100.0 - bufferPressure) / 100.0) * real_variance + bufferPressure;

			VariancePercentage = (int)real_variance;

			VideoHookingFpsChanges.Add(VariancePercentage);
			VideoHookingBufferFillState.Add(bufferPressure);
			Notify("VideoHookingFpsChanges");
			Notify("VideoHookingBufferFillState");

			// Both rates are stored before the check because setFrameRateIsDifferentThenInOptions
			// reads them for its incident.
			ItemFrameRate = frameRate;
			// UpdateSystemLoad computes its buffer reserve from this value; before the first call
			// it is 0 and the reserve computes as -1.
			OptionsFrameRate = optionsFrameRate;
			// A warning is raised only when the item rate is nonzero beyond the tolerance and
			// differs from the options rate by more than 0.02.
			setFrameRateIsDifferentThenInOptions(!matchFrameRates(frameRate, 0) && !matchFrameRates(frameRate, optionsFrameRate));

			// Formatted with the current culture; zero or negative rates show as empty.
			if (frameRate > 0)
				FrameRateFps = string.Format("{0}", frameRate);
			else
				FrameRateFps = string.Empty;
		}

		public bool ShowFrameRateDifferentThenInOptionsHint { get { return isFrameRateDifferentThenInOptions && showFrameRateDifferentThenInOptionsHint; } }

		/// <summary>
		/// Sends an fpswarn incident only on a false-to-true transition; staying true sends nothing
		/// more, while dropping to false lets a later mismatch send again. Rates are written with
		/// G4 in the invariant culture, for example 29.97.
		/// </summary>
		private void setFrameRateIsDifferentThenInOptions(bool value)
		{
			if (value && !isFrameRateDifferentThenInOptions)
			{
				Dictionary<string, string> p = new Dictionary<string, string>();
				p.Add("ItemFrameRate", ItemFrameRate.ToString("G4", System.Globalization.CultureInfo.InvariantCulture));
				p.Add("OptionsFrameRate", OptionsFrameRate.ToString("G4", System.Globalization.CultureInfo.InvariantCulture));
				IxroVex.UserDataEvents.SaveVideo_Incident(IxroVex.UserDataEvents.SaveVideoIncidentType.fpswarn, MetaWebId, SessionId, p);
			}

            // Notifies the combined hint property, since that is what bindings read, rather than
            // the private field.
            SetAndNotify(ref isFrameRateDifferentThenInOptions, value, "ShowFrameRateDifferentThenInOptionsHint");
		}

		/// <summary>
		/// Hides the hint for the rest of this item's life; a later mismatch does not show it
		/// again.
		/// </summary>
		public void hideFrameRateDifferentThenInOptionsHint()
		{
			showFrameRateDifferentThenInOptionsHint = false;
			Notify("ShowFrameRateDifferentThenInOptionsHint");
		}

		private double itemFrameRate;
		public double ItemFrameRate
		{
			get { return itemFrameRate; }
			private set { SetAndNotify(ref itemFrameRate, value, "ItemFrameRate"); }
		}

		private double optionsFrameRate;	
		public double OptionsFrameRate
		{
			get { return optionsFrameRate; }
			set { SetAndNotify(ref optionsFrameRate, value, "OptionsFrameRate"); }
		}
	}
}
