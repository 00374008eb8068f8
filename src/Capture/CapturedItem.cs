/*
 * Wraps a capture-core item and its state object (tormeraItem) as one item that can be displayed
 * and played. The constructor registers this object as a listener for activity and processing
 * changes on tormeraItem and hands itself to coreItem as display data. Each state callback
 * refreshes the stalled flag, raises notifications for the derived properties, optionally fires
 * the download start/stop events, records the state it just saw, and, when processing finishes,
 * copies recognizer tags into coreItem.Tags. The derived properties such as CanSave and VideoState
 * read live state on every access. Tag editing is supported in two ways: by backing up and
 * restoring coreItem.Tags, and through a CapturedInplaceEditableItem that InitEditableItem creates
 * and CleanupEditableItem discards.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using log4net;

using SolneTor;
using ManagedInterfaces;
using CaptureCore;



namespace Capture
{
  public class CapturedItem : ItemDisplayData, ActivityNotifier.IStateChangeListener
  {
    /// <summary>
    /// Both download events are raised only from NotifyDownloadState, which runs only while
    /// ShouldNotifyDownloadState is true.
    /// </summary>
    public event DownloadStartedDelegate DownloadStarted;
    public event DownloadStoppedDelegate DownloadStopped;

    /// <summary>
    /// Raised only when the recognizer supplies a different picture path; other tag changes do not
    /// raise it.
    /// </summary>
    public event PPQTagsChangedDelegate PPQTagsChanged;

    protected CaptureCore.ICaptureCoreItem coreItem;
    protected ManagedSolneTortate tormeraItem;

    private bool isDelayed = false;
    private bool showVideoWasAlreadyRunningWhenRecordingStartedHint = true;
    private bool wasVideoAlreadyRunningWhenRecordingStarted = false;

    private bool isStalled = false;
    private long stalledTimeStamp = 0;


    /// <summary>
    /// Download events stay off until a caller sets ShouldNotifyDownloadState. The last-seen states
    /// are seeded from the current state so that the first callback compares against the state at
    /// construction.
    /// </summary>
    public CapturedItem( ICaptureCoreItem coreItem, ManagedSolneTortate tormeraItem )
    {
      this.coreItem = coreItem;
      this.tormeraItem = tormeraItem;

      tormeraItem.AddActivityChangeListener( this );
      tormeraItem.AddProcessingStateChangeListener( this );

      coreItem.setItemDisplayData( this );
      this.hasVideoContent = coreItem.IsVideo;
      sourceURL = coreItem.Domain;

      ShouldNotifyDownloadState = false;
      this.lastProcessingState = tormeraItem.ProcessingState;
      this.lastActivityState = tormeraItem.ActivityState;

      RecordingMode = CaptureVideoRecordingMode.Normal;
      IsStoppedByUser = false;
    }

    public ICaptureCoreItem CoreItem
    {
      get
      {
        return coreItem;
      }
    }

    public ManagedSolneTortate TormeraItem
    {
      get
      {
        return tormeraItem;
      }
    }

    /// <summary>
    /// Items in MO can always play; hard-captured items only once the download is complete; all
    /// others need a non-failed state and a non-empty download URL.
    /// </summary>
    public override bool CanStartPlay
    {
      get
      {
        if( tormeraItem.IsInMO )
        {
          return true;
        }
        else if( coreItem.IsHardCaptured )
        {
          return tormeraItem.ProcessingState == ProcessingStateType.downloadComplete;
        }
        else
        {
          return !tormeraItem.IsFailed && !( string.IsNullOrEmpty( coreItem.DownloadUrl ) );
        }
      }
    }

    public bool CanSave
    {
      get
      {
        return isActionAllowed( CapturedItemAction.Save );
      }
    }

    public bool CanStop
    {
      get
      {
        // Filter and Remove are both refused only for soundcard-captured items, so this is false
        // exactly for those items.
        return isActionAllowed( CapturedItemAction.Filter ) || isActionAllowed( CapturedItemAction.Remove );
      }
    }

    public bool IsPreloaded
    {
      get
      {
        return ( tormeraItem.ProcessingState == ProcessingStateType.downloadComplete );
      }
    }

    public bool IsCompleted
    {
      get
      {
        return tormeraItem.isPastDownloading();
      }
    }

    public bool IsRecording
    {
      get
      {
        return ( tormeraItem.IsDownloading || tormeraItem.IsCaching );
      }
    }

    public bool IsDelayed
    {
      get
      {
        return isDelayed;
      }

      set
      {
        if( isDelayed != value )
        {
          isDelayed = value;
          // Only a real change raises the notification, and it goes through UIDelayedNotify rather
          // than Notify.
          UIDelayedNotify( "IsDelayed" );
        }
      }
    }

    public bool ShowVideoWasAlreadyRunningWhenRecordingStartedHint
    {
      get
      {
        // Both flags must hold; once hideHint_VideoWasAlreadyRunningWhenRecordingStarted clears
        // the show flag, nothing here sets it back, so the hint stays hidden for this object.
        return wasVideoAlreadyRunningWhenRecordingStarted && showVideoWasAlreadyRunningWhenRecordingStartedHint;
      }
    }


    public void setVideoWasAlreadyRunningWhenRecordingStarted()
    {
      // The incident is recorded only on the first call; later calls reassign true and record
      // nothing.
      if( !wasVideoAlreadyRunningWhenRecordingStarted )
      {
        IxroVex.UserDataEvents.SaveVideo_Incident( IxroVex.UserDataEvents.SaveVideoIncidentType.beginwarn, CoreItem.MetaWebId, CoreItem.SessionId, null );
      }
      SetAndNotify( ref wasVideoAlreadyRunningWhenRecordingStarted, true, "ShowVideoWasAlreadyRunningWhenRecordingStartedHint" );
    }

    public void hideHint_VideoWasAlreadyRunningWhenRecordingStarted()
    {
      showVideoWasAlreadyRunningWhenRecordingStartedHint = false;
      Notify( "ShowVideoWasAlreadyRunningWhenRecordingStartedHint" );
    }

    public bool IsStalled
    {
      get
      {
        return isStalled;
      }
    }

    public long StalledTimeStamp
    {
      get
      {
        return stalledTimeStamp;
      }
    }

    public string DisplayName
    {
      get
      {
        return coreItem.Description;
      }
    }

    #region methods
    /// <summary>
    /// Any action not listed below falls through to false.
    /// </summary>
    public bool isActionAllowed( CapturedItemAction action )
    {
      bool isAllowed = false;
      switch( action )
      {
        case CapturedItemAction.Save:
          // For example, a hard-captured item that is not running cannot be saved; a radio-rip
          // video that is past downloading and still available is then allowed by the next check,
          // even if the conditions on this line had refused it.
          isAllowed = !tormeraItem.IsInMO && tormeraItem.ProcessingState != ProcessingStateType.failed && !coreItem.IsNoMoreAvailable;
          if( coreItem.IsHardCaptured )
          {
            isAllowed = isAllowed && this.tormeraItem.isRunning();
          }
          if( CoreItem.IsRadioRipVideo && tormeraItem.isPastDownloading() && !coreItem.IsNoMoreAvailable )
          {
            isAllowed = true;
          }
          break;

        case CapturedItemAction.Cancel:
          isAllowed = !tormeraItem.IsDownloading;
          break;

        case CapturedItemAction.Remove:
          // Remove and Filter are allowed for every item except soundcard-captured ones.
          isAllowed = true;
          // If item is recorded from the soundcard, it must be removed at once
          if( coreItem.IsSoundcardCaptured )
          {
            isAllowed = false;
          }
          break;

        case CapturedItemAction.Filter:
          isAllowed = true;
          // If item is recorded from the soundcard, it must be removed at once
          if( coreItem.IsSoundcardCaptured )
          {
            isAllowed = false;
          }
          break;
      }

      return isAllowed;
    }
    #endregion

    public virtual void OnActivityStateChanged()
    {
      // The stalled flag is refreshed first, so anything reading IsStalled during the
      // notifications below sees the new state.
      this.UpdateStalled();
      Notify( "CanSave" );
      Notify( "CanStop" );
      Notify( "IsRecording" );
      Notify( "VideoState" );
      Notify( "CanSearchMovieTags" );

      // NotifyDownloadState must run before lastActivityState is overwritten; it compares the
      // current state against the previous one to detect duplicate callbacks.
      if( this.ShouldNotifyDownloadState )
        this.NotifyDownloadState();

      this.lastActivityState = tormeraItem.ActivityState;

      if( tormeraItem.ActivityState == ActivityStateType.formatError )
      {
        // A format error on any item raises the session-wide encoding error flag; nothing shown
        // here clears it.
        IxroVex.MainWndStatus.Instance.CaptureSession_EncodingError = true;
      }
    }

    public virtual void OnProcessingStateChanged()
    {
      this.UpdateStalled();
      Notify( "CanSave" );
      Notify( "IsPreloaded" );
      Notify( "IsCompleted" );
      Notify( "IsRecording" );
      Notify( "VideoState" );
      Notify( "CanSearchMovieTags" );

      if( this.ShouldNotifyDownloadState )
        this.NotifyDownloadState();

      // Recorded after the notifications, mirroring how the activity callback handles
      // lastActivityState.
      this.lastProcessingState = tormeraItem.ProcessingState;

      //Check if recognizer sent info about new tags
      if( tormeraItem.ProcessingState == ProcessingStateType.processingFinished )
      {
        UpdateTagsFromPPQ();
      }
    }

    /// <summary>
    /// Track number and year are assigned only when they parse as integers, so "07" becomes 7 while
    /// an empty or non-numeric string leaves the previous value in place.
    /// </summary>
    private void UpdateTagsFromPPQ()
    {
      coreItem.Tags.Artist = coreItem.ItemData4PPQ.fileTagsData.artist;
      coreItem.Tags.Title = coreItem.ItemData4PPQ.fileTagsData.FILETAGSDATA_pureTitle;
      coreItem.Tags.Album = coreItem.ItemData4PPQ.fileTagsData.album;
      coreItem.Tags.Genre = coreItem.ItemData4PPQ.fileTagsData.genre;
      int trackNumber = 0;
      if( int.TryParse( coreItem.ItemData4PPQ.fileTagsData.trackNumber, out trackNumber ) )
      {
        coreItem.Tags.TrackNumber = trackNumber;
      }

      int year = 0;
      if( int.TryParse( coreItem.ItemData4PPQ.fileTagsData.year, out year ) )
      {
        coreItem.Tags.Year = year;
      }

      if( coreItem.ItemData4PPQ.fileTagsData.pictureFilePath != coreItem.Tags.PictureFilePath )
      {
        coreItem.Tags.PictureFilePath = coreItem.ItemData4PPQ.fileTagsData.pictureFilePath;

        if( this.PPQTagsChanged != null )
        {
          this.PPQTagsChanged( this, coreItem.Tags );
        }
      }
    }

    /// <summary>
    /// Counts as stalled when downloading has finished or is past, when a format error occurred, or
    /// when activity has stopped.
    /// </summary>
    private bool IsStalledNow()
    {
      return this.IsPreloaded
          || this.IsCompleted
          || this.tormeraItem.ActivityState == ActivityStateType.formatError
          || this.tormeraItem.ActivityState == ActivityStateType.stopped;
    }

    private void UpdateStalled()
    {
      this.isStalled = this.IsStalledNow();
      // The timestamp is renewed on every callback while stalled, so it holds the time of the most
      // recent callback rather than of the first one.
      if( this.isStalled ) stalledTimeStamp = DateTime.Now.Ticks;
    }

    /// <summary>
    /// Checks in order: a highlighted capture advertisement is always Filtered; a recorded item is
    /// Recorded unless it is a radio-rip video that is no longer available; a format error gives
    /// Error; while running, idle or completed processing shows availability and other processing
    /// states show Recording; anything else shows availability.
    /// </summary>
    public VideoItemState VideoState
    {
      get
      {
        if( this.coreItem.IsHighlightedVideoCaptureAdvertisement )
            return VideoItemState.Filtered;
        if( tormeraItem.ProcessingState == ProcessingStateType.recorded )
        {
          // Example: recorded, IsNoMoreAvailable true and IsRadioRipVideo false gives Recorded;
          // only when both are true is the result NotAvailable.
          if( ( !coreItem.IsNoMoreAvailable ) || ( coreItem.IsRadioRipVideo == false ) )
          {
            return VideoItemState.Recorded;
          }
          else
          {
            return VideoItemState.NotAvailable;
          }
        }
        else if( tormeraItem.ActivityState == ActivityStateType.formatError )
        {
          return VideoItemState.Error;
        }
        else if( tormeraItem.ActivityState == ActivityStateType.running )
        {
          if( tormeraItem.ProcessingState == ProcessingStateType.idle
                                                    || tormeraItem.ProcessingState == ProcessingStateType.streamRecordingComplete
                                                    || tormeraItem.ProcessingState == ProcessingStateType.downloadComplete )
          {
            if( !coreItem.IsNoMoreAvailable )
            {
              return VideoItemState.Available;
            }
            else
            {
              return VideoItemState.NotAvailable;
            }
          }
          else if( tormeraItem.ActivityState == ActivityStateType.running )
          {
            return VideoItemState.Recording;
          }
          else if( !coreItem.IsNoMoreAvailable )
          {
            return VideoItemState.Available;
          }
          else
          {
            return VideoItemState.NotAvailable;
          }
        }
        else
        {
          if( !coreItem.IsNoMoreAvailable )
          {
            return VideoItemState.Available;
          }
          else
          {
            return VideoItemState.NotAvailable;
          }
        }
      }
    }

    public bool ShouldNotifyDownloadState
    {
      get;
      set;
    }

    /// <summary>
    /// shouldNotifyStart starts true, is cleared by NotifyDownloadStart and set again by
    /// NotifyDownloadStop, so a repeated callback with an unchanged running state raises a start
    /// event only if no start has been raised since the last stop. A changed state maps to Failed,
    /// Stopped or a start; otherwise a recorded processing state raises Finished.
    /// </summary>
    private void NotifyDownloadState()
    {
      if( this.tormeraItem.ActivityState == this.lastActivityState ) //the state changer may trigger this function twice
      {
        if( this.tormeraItem.ActivityState == ActivityStateType.running
            && shouldNotifyStart  )
        {
          NotifyDownloadStart();
        }
      }
      else if( this.tormeraItem.ActivityState == ActivityStateType.formatError )
      {
        this.NotifyDownloadStop( DownloadResult.Failed );
      }
      else if( this.tormeraItem.ActivityState == ActivityStateType.stopped )
      {
        this.NotifyDownloadStop( DownloadResult.Stopped );
      }
      else if( this.tormeraItem.ActivityState == ActivityStateType.running )
      {
        // On an actual change to running, the start event is raised regardless of
        // shouldNotifyStart.
        this.NotifyDownloadStart();
      }
      else if( this.tormeraItem.ProcessingState == ProcessingStateType.recorded )
      {
        this.NotifyDownloadStop( DownloadResult.Finished );
      }
    }

    private void NotifyDownloadStart()
    {
      if( this.DownloadStarted != null )
        this.DownloadStarted( this );
      this.shouldNotifyStart = false;
      this.shouldNotifyStop = true;
    }

    private void NotifyDownloadStop( DownloadResult result )
    {
      if( this.DownloadStopped != null )
        this.DownloadStopped( this, result );
      this.shouldNotifyStart = true;
      this.shouldNotifyStop = false;
    }

    public bool IsStoppedByUser
    {
      get;
      set;
    }

    #region Inplace editing token
    public bool IsTrackNumberEditMode
    {
      get
      {
        return this.isTrackNumberEditMode;
      }
      set
      {
        if( this.isTrackNumberEditMode != value )
        {
          this.isTrackNumberEditMode = value;
          Notify( "IsTrackNumberEditMode" );
        }
      }
    }
    public bool IsTitleEditMode
    {
      get
      {
        return this.isTitleEditMode;
      }
      set
      {
        // Title and artist edit modes forward every assignment, even an unchanged one, to
        // CoreItem.IsEditMode; album and track number edit modes do not.
        this.CoreItem.IsEditMode = value;
        if( this.isTitleEditMode != value )
        {
          this.isTitleEditMode = value;
          Notify( "IsTitleEditMode" );
        }
      }
    }
    public bool IsArtistEditMode
    {
      get
      {
        return this.isArtistEditMode;
      }
      set
      {
        this.CoreItem.IsEditMode = value;
        if( this.isArtistEditMode != value )
        {
          this.isArtistEditMode = value;
          Notify( "IsArtistEditMode" );
        }
      }
    }
    public bool IsAlbumEditMode
    {
      get
      {
        return this.isAlbumEditMode;
      }
      set
      {
        if( this.isAlbumEditMode != value )
        {
          this.isAlbumEditMode = value;
          Notify( "IsAlbumEditMode" );
        }
      }
    }

    public string BackupArtist
    {
      get;
      set;
    }
    public string BackupTitle
    {
      get;
      set;
    }
    public string BackupAlbum
    {
      get;
      set;
    }
    public string BackupTrackNumber
    {
      get;
      set;
    }

    /// <summary>
    /// The track number is stored as text; RestoreTags and HasDirtyTags parse it back, and a failed
    /// parse counts as 0.
    /// </summary>
    public void BackupTags()
    {
      this.BackupArtist = this.CoreItem.Tags.Artist;
      this.BackupTitle = this.CoreItem.Tags.Title;
      this.BackupAlbum = this.CoreItem.Tags.Album;
      this.BackupTrackNumber = this.CoreItem.Tags.TrackNumber.ToString();
    }

    public void RestoreTags()
    {
      this.CoreItem.Tags.Artist = this.BackupArtist;
      this.CoreItem.Tags.Title = this.BackupTitle;
      this.CoreItem.Tags.Album = this.BackupAlbum;
      int trackNumber = 0;
      Int32.TryParse( this.BackupTrackNumber, out trackNumber );
      this.CoreItem.Tags.TrackNumber = trackNumber;
    }

    /// <summary>
    /// string.Equals treats two nulls as equal. Example: backed-up track "5" with current
    /// TrackNumber 5 is not dirty, while current 6 is.
    /// </summary>
    public bool HasDirtyTags()
    {
      if( !string.Equals( this.CoreItem.Tags.Artist, this.BackupArtist ) )
        return true;
      if( !string.Equals( this.CoreItem.Tags.Title, this.BackupTitle ) )
        return true;
      if( !string.Equals( this.CoreItem.Tags.Album, this.BackupAlbum ) )
        return true;
      int trackNumber = 0;
      Int32.TryParse( this.BackupTrackNumber, out trackNumber );
      if( this.CoreItem.Tags.TrackNumber != trackNumber )
        return true;
      return false;
    }
    #endregion

    #region In Place Edit Item
    public CapturedInplaceEditableItem EditableItem
    {
      get
      {
        return this.editableItem;
      }
      set
      {
        SetAndNotify( ref this.editableItem, value, "EditableItem" );
      }
    }

    public virtual bool IsEditItemMode
    {
      get
      {
        return this.isEditItemMode;
      }
      set
      {
        if( this.isEditItemMode != value )
        {
          this.isEditItemMode = value;
          Notify( "IsEditItemMode" );
        }
      }
    }

    /// <summary>
    /// A second call keeps the existing editable item and any edits in it. A track number of zero
    /// or less is shown as an empty string, so 0 becomes "" and 3 becomes "3".
    /// </summary>
    public void InitEditableItem()
    {
      if( this.EditableItem == null )
      {
        this.EditableItem = new CapturedInplaceEditableItem();
        this.EditableItem.Item = this;

        // Assigning the original already sets the working value, so the following line assigns an
        // equal value.
        this.EditableItem.OrigArtist = this.CoreItem.Tags.Artist; //this also sets artist = origartist
        this.EditableItem.Artist = this.CoreItem.Tags.Artist;
        this.EditableItem.OrigTitle = this.CoreItem.Tags.Title; //this also sets title = origtitle
        this.EditableItem.Title = this.CoreItem.Tags.Title;
        this.EditableItem.OrigAlbum = this.CoreItem.Tags.Album; //this also sets album = origalbum
        this.EditableItem.Album = this.CoreItem.Tags.Album;
        string trackNumber = this.CoreItem.Tags.TrackNumber > 0 ? this.CoreItem.Tags.TrackNumber.ToString() : string.Empty;
        this.EditableItem.OrigTrackNumber = trackNumber; //this also sets tracknumber = origtracknumber
        this.EditableItem.TrackNumber = trackNumber;
      }
    }

    public void CleanupEditableItem()
    {
      if( this.EditableItem != null )
      {
        // Clear also sets the editable item's Item to null, removing its link back to this item
        // before the reference is dropped.
        this.EditableItem.Clear();
        this.EditableItem = null;
      }
    }
    #endregion

    public bool CanSearchMovieTags
    {
      get
      {
        // A single search disables the option, and otherwise it requires a recorded video with
        // some movie-name quality.
        if( this.AlreadySearchedMovieTags )
          return false;
        else
          return ( this.VideoState == VideoItemState.Recorded && this.CoreItem.MovieNameQuality != MovieNameQuality.None );
      }
    }

    public bool AlreadySearchedMovieTags
    {
      get
      {
        return this.CoreItem.AlreadySearchedMovieTags;
      }
      set
      {
        // The flag lives on CoreItem; only a real change raises the CanSearchMovieTags
        // notification.
        if( this.CoreItem.AlreadySearchedMovieTags != value )
        {
          this.CoreItem.AlreadySearchedMovieTags = value;
          Notify( "CanSearchMovieTags" );
        }
      }
    }

    public CaptureVideoRecordingMode RecordingMode { get; set; }



    #region private types and fields
    protected CapturedInplaceEditableItem editableItem;
    protected bool isEditItemMode;
    private bool isTrackNumberEditMode;
    private bool isTitleEditMode;
    private bool isArtistEditMode;
    private bool isAlbumEditMode;

    /// <summary>
    /// The states seen at the previous callback, used by NotifyDownloadState to tell real changes
    /// from repeated calls.
    /// </summary>
    private SolneTor.ProcessingStateType lastProcessingState;
    private SolneTor.ActivityStateType lastActivityState;
    private bool shouldNotifyStart = true;
    private bool shouldNotifyStop = false;
    #endregion

  }

}
