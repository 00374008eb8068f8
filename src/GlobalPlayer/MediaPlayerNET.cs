/*
 * Drives an IMediaPlayer, set through RealMediaPlayer, as the shared global player for local media
 * files on top of the ItemPlayerBase playback flow. Starting an item resolves its local path and
 * plays it, then loads subtitles and the valid skip fragments stored with the video. Periodic
 * updateTimeAndPosition calls push the time, seek percentage, active subtitle text and active
 * fragment into playerDataModel, and report when the track ends. The volume is remembered in
 * previousVolume so that pausing and muting can drop it to zero and later restore it. The class
 * also stops playback when a critical operation starts, and reloads all subtitle files whenever
 * the configured default text encoding changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ManagedConfig;
using ManagedInterfaces;
using MediaManager;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.VideoEditor;
using IxroVex.MM;
using System.Windows.Threading;
using RSControls;
using CaptureCore;
using SolneTor;
using System.Text.RegularExpressions;

namespace GlobalPlayer 
{

   #region RealMediaPlayer

   public class MediaPlayerNET : ItemPlayerBase, ICODisturberManaged
   {
      private static log4net.ILog logger = log4net.LogManager.GetLogger("MediaPlayerNET");

      /// <summary>
      /// Single shared instance; CanPlay and SubtitleFile loading go through it. RealMediaPlayer
      /// must be set before any playback call.
      /// </summary>
      public static MediaPlayerNET Instance { get; } = new MediaPlayerNET();

      public MediaPlayerNET()
      {
         playerDataModel.CanChangeSpeed = true;
         // Builds the encoding from the stored config code at construction, so subtitle reads use
         // it from the start.
         OnDefaultEncodingChanged();
      }

      public IMediaPlayer RealMediaPlayer { get; set; }

      public override bool CanSeekWhilePaused
      {
         get { return true; }
      }


      public override void pauseOrResumePlaying()
      {
         var rmp = RealMediaPlayer;
         if( playerDataModel.PlayingState == PlayingStateType.Playing )
         {
            playerDataModel.setPlayingState( PlayingStateType.Paused );
            // The volume goes to zero while paused. Resuming restores the remembered volume, or
            // keeps zero if the global mute is on.
            rmp.Pause();
            rmp.Volume = 0;
         }
         else
         {
            playerDataModel.setPlayingState( PlayingStateType.Playing );
            rmp.Play();
            rmp.Volume = GlobalPlayerControlsDataModel.Instance.IsMuted ? 0.0 : previousVolume;
         }
      }

      public override void updateTimeAndPosition()
      {
         if( !CanAutoUpdateTimeAndPosition )
            return;

         var rmp = RealMediaPlayer;
         var currentTime = rmp.CurrentPosition.TotalSeconds;
         var totalTime = rmp.Duration.TotalSeconds;
         playerDataModel.setCurrentTime( (int)currentTime );
         playerDataModel.setTotalTime( (int)totalTime );
         // The seek position is a percentage: 30 s into a 120 s file gives 25.0. A zero duration
         // gives 0, which avoids dividing by zero.
         playerDataModel.SeekPosition = totalTime > 0 ? 100.0 * currentTime / totalTime : 0;
         // Local files are fully available, so buffering always shows as complete.
         playerDataModel.BufferedPosition = 100.0;
         // The end is reported only once the duration is known. Subtitles and fragments are
         // cleared before the business logic moves on.
         if( currentTime >= totalTime && totalTime > 0 )
         {
            playerDataModel.ClearSubtitlesAndFragmentsToSkip();
            ItemDisplayAndPlayerBusinessLogic.trackEnded( this, SolneTor.TrackEndState.FinishedOk );
         }

         if( playerDataModel.CurrentSubtitle != null )
         {
            var currentSubtitleItem = playerDataModel.CurrentSubtitle.GetSubtitleItem( currentTime );
            playerDataModel.CurrentSubtitleText = currentSubtitleItem?.Text;
         }

         if( playerDataModel.FragmentsToSkip.Count > 0 )
         {
            // The fragment interval includes its start and excludes its end; the result is null
            // when the time falls in no fragment.
            playerDataModel.CurrentFragmentToSkip = playerDataModel.FragmentsToSkip.FirstOrDefault( f => f.startTime <= currentTime && currentTime < f.endTime );
         }
      }

      protected override bool canSeekTo( double seekToValue )
      {
         return true;
      }

      protected override bool seekTo( double percent )
      {
         // Converts the percentage back to seconds: 50 on a 600 s file seeks to 300 s.
         ChangePosition( TimeSpan.FromSeconds( percent / 100 * RealMediaPlayer.Duration.TotalSeconds ) );
         return true;
      }

      protected override bool startActualPlayer( ICustomLivePlayer customLivePlayer, PlayableItem item )
      {
         GlobalPlayerControlsDataModel.Instance.PlayerKind = PlayerKind.MediaPlayer;

         // Volume and mute are applied before play, so the file starts at the global level.
         setVolume( GlobalPlayerControlsDataModel.Instance.Volume );
         setMuted( GlobalPlayerControlsDataModel.Instance.IsMuted );
         playerDataModel.setCurrentItemIsSeekable( true );
         playerDataModel.setPlayingState( PlayingStateType.Playing );

         RealMediaPlayer.FilePath = GetFilePath( item );
         RealMediaPlayer.Play();

         // Clears what the previous item left behind before this item's subtitles and fragments
         // are loaded.
         playerDataModel.ClearSubtitlesAndFragmentsToSkip();
         var mediaFile = GetMediaFile( item );
         if( mediaFile != null && mediaFile.IsVideo )
         {
            SubtitleSearchVm.GetAllSubtitles( mediaFile ).ForEach( playerDataModel.SubtitleFiles.Add );

            if( ManagedConfig.PlayerConfig.Instance.ShowDefaultSubtitle )
            {
               // Prefers the subtitle flagged as default and falls back to the first one found.
               playerDataModel.CurrentSubtitle = playerDataModel.SubtitleFiles.FirstOrDefault( f => f.IsDefault ) ?? playerDataModel.SubtitleFiles.FirstOrDefault();
            }


            // Skip intervals are stored as XML text on the video; only fragments that pass IsValid
            // are kept.
            var fragments = BelsaTra.Utils.XmlSerializerHelper.DeserializeFromText<List<FragmentToSkip>>(mediaFile.Video.VideoIntervals);
            playerDataModel.FragmentsToSkip.AddRange( fragments.Where( f => f.IsValid ));
         }

         return true;
      }

      protected override void stopActualPlayer()
      {
         playerDataModel.ClearSubtitlesAndFragmentsToSkip();
         UIDispatcher.BeginInvokeIfNecessary( RealMediaPlayer.Stop );
      }


      /// <summary>
      /// The last non-muted volume as a 0 to 1 fraction, restored on unmute and on resume.
      /// </summary>
      private double previousVolume;

      public override void setVolume( int volumePercent )
      {
         // Converts percent to the player's 0 to 1 scale, so 75 becomes 0.75. The value is also
         // stored as the restore level.
         RealMediaPlayer.Volume = previousVolume = volumePercent / 100.0;
      }

      public override void setMuted( bool muted )
      {
         if( muted )
         {
            // While paused the player volume is already zero, so it must not overwrite the
            // remembered level.
            if( playerDataModel.PlayingState != PlayingStateType.Paused )
               previousVolume = RealMediaPlayer.Volume;
            RealMediaPlayer.Volume = 0.0;
         }
         else
            RealMediaPlayer.Volume = previousVolume;
      }

      private async void ChangePosition( TimeSpan position )
      {
         var player = RealMediaPlayer;

         // A playing player takes the new position directly. A paused or stopped one goes through
         // the play-then-pause sequence below.
         if( player.IsPlaying )
         {
            player.CurrentPosition = position;
         }
         else
         {
            var volume = player.Volume;
            await Task.Delay( 10 );

            // HACK: Media Element moves to requested position only after pause/play
            player.Volume = 0;
            player.Play();
            await Task.Delay( 10 );

            player.Pause();
            player.CurrentPosition = position;
            // The volume is restored only after the brief silent play, so the seek makes no sound.
            player.Volume = volume;

         }
      }

      bool ICODisturberManaged.isDisturbing( CriticalOperationType coType )
      {
         // Playback counts as disturbing a critical operation only while it is playing, not while
         // paused.
         return playerDataModel.PlayingState == PlayingStateType.Playing;
      }

      void ICODisturberManaged.onCOInitiated( CriticalOperationType coType )
      {
         // During a shutdown with the TV player active, nothing is stopped here.
         if( GlobalPlayerControlsDataModel.Instance.IsTVPlayerActive && coType == CriticalOperationType.Shutdown )
         {
            return;
         }

         if( !GlobalPlayerControlsDataModel.Instance.IsMediaPlayerActive )
         {
            // stop item currently playing
            UIDispatcher.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( GlobalPlayerControlsDataModel.Instance.CurrentPlayList.stopCurrentItem ) );
         }
      }


      void ICODisturberManaged.onCOFinalized( CriticalOperationType coType )
      {
      }

      #region Subtitles

      public int DefaultEncodingCode
      {
         get
         {
            return PlayerConfig.Instance.DefaultEncodingCode;
         }

         set
         {
            // Only a real change writes the config and reloads the subtitles.
            if( PlayerConfig.Instance.DefaultEncodingCode != value )
            {
               PlayerConfig.Instance.DefaultEncodingCode = value;
               OnDefaultEncodingChanged();
            }
         }
      }

      private Encoding encoding;
      private void OnDefaultEncodingChanged()
      {
         try
         {
            // A negative code means no fixed encoding, so files are read with File.ReadAllText's
            // default handling.
            encoding = DefaultEncodingCode < 0 ? null : Encoding.GetEncoding( DefaultEncodingCode );
         }
         catch( Exception e )
         {
            logger.Warn( $"Invalid Encoding code: {DefaultEncodingCode}: {e.GetExceptionMessage(true)}" );
            // An unknown code falls back to the default reading instead of failing.
            encoding = null;
         }

         // Every loaded subtitle file still on disk is read again with the new encoding. A file
         // that fails is logged, and the rest still reload.
         for( int i = 0; i < playerDataModel.SubtitleFiles.Count; i++ )
         {
            var filePath = playerDataModel.SubtitleFiles[ i ].FilePath;
            if( File.Exists( filePath ) )
            {
               try
               {
                  logger.Info( $"Reloading subtitle with the new encoding from '" + filePath + "'" );
                  playerDataModel.SubtitleFiles[ i ].Text = GetFileTextWithEncoding( filePath );
               }
               catch( Exception e )
               {
                  logger.Error( "Cannot reload subtitle", e );
               }
            }
         }
      }

      public string GetFileTextWithEncoding( string filePath )
      {
         // Returns null when the file does not exist.
         if( !File.Exists( filePath ) )
            return null;

         if( encoding == null )
            return File.ReadAllText( filePath );
         else
            return File.ReadAllText( filePath, encoding );
      }

      public void AddSubtitle( string filePath )
      {
         // Skips files that do not exist and paths that are already loaded, comparing paths
         // without regard to case.
         if( !File.Exists( filePath ) || playerDataModel.SubtitleFiles.Any( s => string.Equals( s.FilePath, filePath, StringComparison.OrdinalIgnoreCase ) ) )
            return;

         var subtitleFile = new SubtitleFile()
         {
            Name = Path.GetFileNameWithoutExtension( filePath ),
            Text = GetFileTextWithEncoding( filePath ),
            FilePath = filePath
         };

         playerDataModel.SubtitleFiles.Add( subtitleFile );
      }

      #endregion


      #region File

      public static bool CanPlay( object item )
      {
         if( Instance.RealMediaPlayer == null )
            return false;

         string filePath = GetFilePath( item );

         // A null path gives an empty extension, which falls through to false.
         var extension = Path.GetExtension( filePath ?? "" ).ToLowerInvariant();

         switch( extension )
         {
            case ".mp4":
            case ".mpg":
            case ".avi":
            case ".mkv":
            case ".mov":
            case ".ogg":
            case ".flv":
            case ".wmv":
               // A supported extension still requires the file to exist locally.
               return File.Exists( filePath );
         }

         // Not enabled for WebM because Media Player eats up it's own exceptions and freezes
         return false;
      }

      private static string GetFilePath( object item )
      {
         string strItem = item as string;
         // A string item is taken as the path itself. Any other item is resolved to a MediaFile
         // whose file info must be an IRealFileInfo; otherwise there is no local path.
         if( !( item is string ) )
         {
            MediaFile file = GetMediaFile( item );
            IRealFileInfo rfi = file?.FileInfo as IRealFileInfo;
            if( rfi == null )
               return null;
            strItem = rfi.LocalPath;
         }
         return strItem;
      }

      /// <summary>
      /// Accepts a MediaFile directly. A captured item is accepted only when its TormeraItem
      /// reports IsInMO, and is then looked up by TormeraID. A playable item is accepted when its
      /// display data is a MediaFileItemDisplayData. Anything else gives null.
      /// </summary>
      private static MediaFile GetMediaFile( object item )
      {
         var mf = item as MediaFile;
         if( mf != null )
            return mf;

         var ci = item as Capture.CapturedItem;
         if( ci != null )
         {
            if( !ci.TormeraItem.IsInMO )
               return null;

            return MMHolder.DataProvider.GetFile( ci.TormeraItem.TormeraID );

         }

         var pi = item as PlayableItem;
         if( pi != null )
         {
            MediaFileItemDisplayData mediaFileItemDisplayData = pi.getDisplayItem() as MediaFileItemDisplayData;
            if( mediaFileItemDisplayData != null )
               return mediaFileItemDisplayData.MediaFileVm.Entity;
         }

         return null;
      }

      #endregion
   }

   public class VideoInterval
   {
      public double Start { get; set; }
      public double End { get; set; }
      public VideoIntervalType IntervalType { get; set; }
   }

   #endregion
}
