/*
 * Abstract base for the audio data model that owns three capture sessions (internet recording,
 * continuous sound recording and sound recording with tagging) and maps each CaptureSessionMethod
 * to one of them. OnSessionStarted stores the mapped session as ActiveSession, marks the passive
 * audio action active, notifies SoundRecording for the two soundcard methods, starts the session
 * and logs a user-data event. OnSessionFinished undoes these steps in the same order and clears
 * ActiveSession. Subclasses supply the configuration, session tags, genre dictionary, joining
 * logic and the SoundRecording object. CanJoinItems decides whether a selection of items may be
 * joined.
 */
using System;
using System.Collections.Generic;
using log4net;


using SolneTor;
using CaptureCore;
using ManagedInterfaces;
using RecognitionResult = ManagedInterfaces.RecognitionResult;
using IxroVex;

namespace Capture
{
  // Base class for AudioDataModel
  //
  public abstract class ICaptureAudioDataModel : CommonAudioVideoDataModel
  {
    protected InternetRecordingAudioSession _internetRecordingAudioSession;
    protected SoundRecordingContinuoslyAudioSession _soundRecordingContinuoslyAudioSession;
    protected SoundRecordingWithTaggingAudioSession _soundRecordingWithTaggingAudioSession;

    public ICaptureAudioDataModel( ICaptureDataModel captureDataModel ) : base( captureDataModel )
    {
      // Each session is stored both in a field, which GetCaptureSession and the session event
      // handlers use, and in a property, which GetAudioSession uses; both refer to the same
      // instance.
      this.InternetRecordingAudioSession = _internetRecordingAudioSession = new InternetRecordingAudioSession( captureDataModel );
      this.SoundRecordingContinuoslyAudioSession = _soundRecordingContinuoslyAudioSession = new SoundRecordingContinuoslyAudioSession( captureDataModel );
      // Config starts null, so CanFilterVisibleItems can be used only after a subclass has
      // assigned Config.
      Config = null;
      CurrentSessionTags = null;
      passiveAudioAction = TormeraActionsMaster.Instance.registerPassiveAction( ETabButtonsSelection.BUTTON_CAPTURE_AUDIO, "ICaptureAudioDataModel" );
    }

    #region Sessions
    /// <summary>
    /// Any method other than the three listed returns null.
    /// </summary>
    public override CaptureSession GetCaptureSession( CaptureSessionMethod method )
    {
      CaptureSession session = null;

      switch( method )
      {
      case CaptureSessionMethod.InternetRecordingAudio:         session = _internetRecordingAudioSession; break;
      case CaptureSessionMethod.SoundRecordingContinuosly:      session = _soundRecordingContinuoslyAudioSession; break;
      case CaptureSessionMethod.SoundRecordingWithTagging:      session = _soundRecordingWithTaggingAudioSession; break;
      }

      return session;
    }
    #endregion

    #region CaptureAudioConfig
    public ICaptureAudioConfig Config
    {
      get;
      protected set;
    }

    public abstract void setIsSessionTagsEnabled( bool value );

    public abstract void setIsSessionTagsActive( bool value );

    public abstract void setCurrentSessionTags( SessionTags value );

    public abstract Dictionary<string, string> GetGenreDictionary();

    private bool isSessionTagsEnabled = false;
    public bool IsSessionTagsEnabled
    {
      get
      {
        return isSessionTagsEnabled;
      }
      protected set
      {
        SetAndNotify( ref isSessionTagsEnabled, value, "IsSessionTagsEnabled" );
      }
    }

    private bool isSessionTagsActive = false;
    public bool IsSessionTagsActive
    {
      get
      {
        return isSessionTagsActive;
      }
      protected set
      {
        SetAndNotify( ref isSessionTagsActive, value, "IsSessionTagsActive" );
      }
    }
    #endregion

    private bool isJoinRecordingsEnabled = false;
    public bool IsJoinRecordingsEnabled
    {
      get
      {
        return isJoinRecordingsEnabled;
      }

      set
      {
        SetAndNotify( ref isJoinRecordingsEnabled, value, "IsJoinRecordingsEnabled" );
      }
    }



    public bool CanFilterVisibleItems
    {
      get { return Config.ShowFilterBar; }
      set { if( Config.ShowFilterBar != value ) { Config.ShowFilterBar = value; Notify( "CanFilterVisibleItems" ); } }
    }


    public SessionTags CurrentSessionTags
    {
      get;
      protected set;
    }

    public abstract void JoinItems( List<CapturedItem> items );

    /// <summary>
    /// Determine if items can be joined
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public bool CanJoinItems( List <CapturedItem> items )
    {
      bool canJoinItems = false;

      // A single item or an empty list cannot be joined. Every item is compared with the session
      // name of the first item, and the loop stops at the first item that fails.
      if( items.Count > 1 )
      {
        //More then 1 item is allowed only if
        //    - Each item is recorded with soundcard and is not part of the continuous recording
        //    - Each item has the same Session Name
        //    - Each item can be played
        //    - The joined items stay below the maximum join time

        string currentItemSessionName = items[0].CoreItem.SessionName;
        long joinedItemsCompletedTime = 0;

        foreach( var item in items )
        {
          // The running total is added before the check, so each item's own TotalCompleted counts.
          // Example: three items of 4000 give totals 4000, 8000 and 12000; the third reaches the
          // 10800 limit, so the result is false.
          joinedItemsCompletedTime += item.CoreItem.TotalCompleted;

          if( item.CoreItem.IsSoundcardCaptured 
              && !item.CoreItem.IsStreamRecordingContinuous 
              && item.CoreItem.SessionName == currentItemSessionName
              && ((GlobalPlayer.PlayableItem)item).CanStartPlay
              && joinedItemsCompletedTime < 10800
              )
          {
            canJoinItems = true;
          }
          else
          {
            canJoinItems = false;
            break;
          }
        }

      }
      return canJoinItems;
    }


    #region static audio recording
    public SoundRecordingBase SoundRecording { get; protected set; }
    #endregion

    #region Internet Recording
    public InternetRecordingAudioSession InternetRecordingAudioSession
    {
      get;
      private set;
    }
    #endregion

    #region Sound Recording Without Tagging- Continuosly
    public AudioSession SoundRecordingContinuoslyAudioSession { get; private set; }
    #endregion

    #region Sound Recording Tagging
    public SoundRecordingWithTaggingAudioSession SoundRecordingWithTaggingAudioSession { get; protected set; }
    #endregion

    #region session events
    /// <summary>
    /// sessionType must be one of the three mapped methods; the lines below read ActiveSession and
    /// its CurrentSessionInfo.
    /// </summary>
    public void OnSessionStarted( CaptureSessionMethod sessionType )
    {
      ActiveSession = GetCaptureSession( sessionType );
      passiveAudioAction.setActionStatus( true );

      if( isSoundRecording( sessionType ) )
      {
        // Only the soundcard methods notify SoundRecording, passing whether the session allows
        // multiple player instances.
        SoundRecording.OnStarted( ActiveSession.CurrentSessionInfo.AllowMultiplePlayersInstances );
      }

      switch( sessionType )
      {
        case CaptureSessionMethod.InternetRecordingAudio:       _internetRecordingAudioSession.sessionStarted(); break;
        case CaptureSessionMethod.SoundRecordingContinuosly:    _soundRecordingContinuoslyAudioSession.sessionStarted(); break;
        case CaptureSessionMethod.SoundRecordingWithTagging:    _soundRecordingWithTaggingAudioSession.sessionStarted(); break;
      }

      IxroVex.UserDataEvents.SaveAudio_Start( ActiveSession.Type, ActiveSession.Id, ActiveSession.CurrentSessionInfo );
    }

    public void OnSessionFinished()
    {
      CaptureSession session = ActiveSession;

      // When no session is active the call does nothing, so a repeated finish is ignored.
      if( session != null )
      {
        CaptureSessionMethod sessionType = session.Type;
        if( isSoundRecording( sessionType ) )
        {
          SoundRecording.OnStopped();
        }

        switch( sessionType )
        {
          case CaptureSessionMethod.InternetRecordingAudio:       _internetRecordingAudioSession.sessionFinished(); break;
          case CaptureSessionMethod.SoundRecordingContinuosly:    _soundRecordingContinuoslyAudioSession.sessionFinished(); break;
          case CaptureSessionMethod.SoundRecordingWithTagging:    _soundRecordingWithTaggingAudioSession.sessionFinished(); break;
        }

        IxroVex.UserDataEvents.SaveAudio_Stop( session.Type, session.Id );

        ActiveSession = null;
        passiveAudioAction.setActionStatus( false );
      }
    }

    /// <summary>
    /// Returns audio session for given item. returns null if given item does not belong to any running session
    /// </summary>
    protected AudioSession GetAudioSession( CapturedItem item )
    {
      // Soundcard items belong to the continuous or the tagging session depending on their
      // recording mode; all other items belong to the internet recording session.
      AudioSession session = null;
      if( item.CoreItem.IsSoundcardCaptured )
      {
        if( item.CoreItem.IsStreamRecordingContinuous )
        {
          session = this.SoundRecordingContinuoslyAudioSession;
        }
        else
        {
          session = this.SoundRecordingWithTaggingAudioSession;
        }
      }
      else
      {
        session = this.InternetRecordingAudioSession;
      }

      // A session is returned only while it is started, so an item from a finished session yields
      // null.
      if( session != null && session.IsStarted )
      {
        return session;
      }
      else
      {
        return null;
      }
    }

    private bool isSoundRecording( CaptureSessionMethod sessionType )
    {
      return sessionType == CaptureSessionMethod.SoundRecordingWithTagging || sessionType == CaptureSessionMethod.SoundRecordingContinuosly;
    }
    #endregion


    /// <summary>
    /// Registered in the constructor for the capture-audio tab; set active when a session starts
    /// and inactive when it finishes.
    /// </summary>
    protected ITormeraAction passiveAudioAction;

  }

}
