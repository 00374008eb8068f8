/*
 * Holds player state as change-notifying properties. Read-only values change through set methods
 * that notify only when the value differs. The derived values (the Is… flags and the time texts)
 * are notified together with the field they are computed from. setPlayingState is the central
 * transition and resets timing and seek state when it returns to Idle. Subtitles and skip
 * fragments are exposed as collections, and ClearSubtitlesAndFragmentsToSkip empties them together
 * with the current selections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ManagedInterfaces;

namespace GlobalPlayer
{
    /// <summary>
    /// State of one player (radio, TV, media file, live stream) as the player controls show it:
    /// playing state, time and position, buffering, subtitles and fragments to skip. Each
    /// ItemPlayerBase owns one; the global controls bind to the one of the current player.
    /// </summary>
    public class PlayerDataModel : BindableObject
    {
        private readonly string name;

        /// <summary>
        /// Starts Idle, so stop and pause are disallowed until setPlayingState changes it.
        /// </summary>
        private PlayingStateType playingState = PlayingStateType.Idle;
        private int currentTime;
        private int totalTime;
        private double seekPosition;
        private double bufferedPosition;
        private bool hasBufferedPosition;
        private bool isCurrentItemSeekable;
        /// <summary>
        /// Visible by default; the other flags start false.
        /// </summary>
        private bool isPositionSliderVisible = true;
        private bool isRecording;
        private bool canChangeSpeed;
        private SubtitleFile currentSubtitle;
        private string currentSubtitleText;
        private FragmentToSkip currentFragmentToSkip;

        public PlayerDataModel(string name)
        {
            this.name = name;
            SubtitleFiles = new ObservableCollection<SubtitleFile>();
            FragmentsToSkip = new List<FragmentToSkip>();
        }

        public string Name
        {
            get { return name; }
        }

        public PlayingStateType PlayingState
        {
            get { return playingState; }
        }

        /// <summary>
        /// Going back to Idle also resets time, position and buffering, so the next item starts
        /// from zero.
        /// </summary>
        public void setPlayingState(PlayingStateType newState)
        {
            // Setting the same state does nothing: no notifications fire, and an Idle-to-Idle call
            // resets nothing.
            if (playingState == newState)
                return;

            playingState = newState;
            if (newState == PlayingStateType.Idle)
            {
                // The reset goes through the setters, so each changed value raises its own
                // notification before PlayingState does.
                setCurrentTime(0);
                setTotalTime(0);
                SeekPosition = 0;
                BufferedPosition = 0;
                HasBufferedPosition = false;
                setCurrentItemIsSeekable(false);
            }
            // The derived flags have no setters, so they must be notified here on every state
            // change.
            Notify("PlayingState");
            Notify("IsPlaying");
            Notify("IsPaused");
            Notify("IsStopAllowed");
            Notify("IsPauseAllowed");
        }

        public bool IsPlaying
        {
            get { return playingState == PlayingStateType.Playing; }
        }

        public bool IsPaused
        {
            get { return playingState == PlayingStateType.Paused; }
        }

        public bool IsStopAllowed
        {
            // True in every state other than Idle, not just Playing and Paused.
            get { return playingState != PlayingStateType.Idle; }
        }

        /// <summary>
        /// Pause toggles, so it is allowed while playing and while paused.
        /// </summary>
        public bool IsPauseAllowed
        {
            get { return playingState == PlayingStateType.Playing || playingState == PlayingStateType.Paused; }
        }

        #region time and position

        /// <summary>
        /// Seconds played.
        /// </summary>
        public int CurrentTime
        {
            get { return currentTime; }
        }

        public void setCurrentTime(int seconds)
        {
            // The text property is notified along with the number because it is computed from it.
            if (currentTime != seconds)
            {
                currentTime = seconds;
                Notify("CurrentTime");
                Notify("CurrentTimeText");
            }
        }

        /// <summary>
        /// Length of the item in seconds; 0 for a live stream.
        /// </summary>
        public int TotalTime
        {
            get { return totalTime; }
        }

        public void setTotalTime(int seconds)
        {
            if (totalTime != seconds)
            {
                totalTime = seconds;
                Notify("TotalTime");
                Notify("TotalTimeText");
            }
        }

        public string CurrentTimeText
        {
            get { return formatTime(currentTime); }
        }

        public string TotalTimeText
        {
            get { return formatTime(totalTime); }
        }

        /// <summary>
        /// Example: 3725 seconds gives "1:02:05", 65 gives "01:05".
        /// </summary>
        private static string formatTime(int seconds)
        {
            // Negative seconds are clamped to 0, giving 00:00.
            var ts = TimeSpan.FromSeconds(Math.Max(0, seconds));
            // Hours appear only from one hour up and are not capped at 24, so 90000 seconds gives
            // 25:00:00; below an hour, minutes and seconds get two digits each.
            return ts.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds)
                                      : string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Position in percent (0..100).
        /// </summary>
        public double SeekPosition
        {
            get { return seekPosition; }
            set
            {
                // There is no range check, so values outside 0..100 are stored as given.
                if (seekPosition != value)
                {
                    seekPosition = value;
                    Notify("SeekPosition");
                }
            }
        }

        /// <summary>
        /// How far the item is buffered, in percent. Setting it marks the buffered position as
        /// known.
        /// </summary>
        public double BufferedPosition
        {
            get { return bufferedPosition; }
            set
            {
                // The flag is raised even when the value is unchanged, so assigning 0 marks
                // zero-buffered as known.
                HasBufferedPosition = true;
                if (bufferedPosition != value)
                {
                    bufferedPosition = value;
                    Notify("BufferedPosition");
                }
            }
        }

        public bool HasBufferedPosition
        {
            get { return hasBufferedPosition; }
            set
            {
                if (hasBufferedPosition != value)
                {
                    hasBufferedPosition = value;
                    Notify("HasBufferedPosition");
                }
            }
        }

        public bool IsCurrentItemSeekable
        {
            get { return isCurrentItemSeekable; }
        }

        public void setCurrentItemIsSeekable(bool seekable)
        {
            if (isCurrentItemSeekable != seekable)
            {
                isCurrentItemSeekable = seekable;
                Notify("IsCurrentItemSeekable");
            }
        }

        public bool IsPositionSliderVisible
        {
            get { return isPositionSliderVisible; }
            set
            {
                if (isPositionSliderVisible != value)
                {
                    isPositionSliderVisible = value;
                    Notify("IsPositionSliderVisible");
                }
            }
        }

        public bool CanChangeSpeed
        {
            get { return canChangeSpeed; }
            set
            {
                if (canChangeSpeed != value)
                {
                    canChangeSpeed = value;
                    Notify("CanChangeSpeed");
                }
            }
        }

        /// <summary>
        /// A recording of the played item is running (TV capture).
        /// </summary>
        public bool IsRecording
        {
            get { return isRecording; }
            set
            {
                if (isRecording != value)
                {
                    isRecording = value;
                    Notify("IsRecording");
                }
            }
        }

        #endregion

        #region subtitles and fragments to skip

        public ObservableCollection<SubtitleFile> SubtitleFiles { get; private set; }

        public SubtitleFile CurrentSubtitle
        {
            get { return currentSubtitle; }
            set
            {
                // Clearing the subtitle also clears the text shown for it.
                if (currentSubtitle != value)
                {
                    currentSubtitle = value;
                    Notify("CurrentSubtitle");
                    if (value == null)
                        CurrentSubtitleText = null;
                }
            }
        }

        public string CurrentSubtitleText
        {
            get { return currentSubtitleText; }
            set
            {
                if (currentSubtitleText != value)
                {
                    currentSubtitleText = value;
                    Notify("CurrentSubtitleText");
                }
            }
        }

        /// <summary>
        /// A plain List, so adding or removing fragments raises no notification, unlike
        /// SubtitleFiles.
        /// </summary>
        public List<FragmentToSkip> FragmentsToSkip { get; private set; }

        /// <summary>
        /// The fragment the position is in now; the controls offer to skip it.
        /// </summary>
        public FragmentToSkip CurrentFragmentToSkip
        {
            get { return currentFragmentToSkip; }
            set
            {
                // Only a different fragment notifies, so assigning the same one again while the
                // position stays inside it does nothing.
                if (currentFragmentToSkip != value)
                {
                    currentFragmentToSkip = value;
                    Notify("CurrentFragmentToSkip");
                }
            }
        }

        public void ClearSubtitlesAndFragmentsToSkip()
        {
            // The selection is cleared before the list so it never refers to a removed file.
            // CurrentSubtitleText is cleared again because the setter above does not touch the
            // text when the subtitle was already null.
            CurrentSubtitle = null;
            CurrentSubtitleText = null;
            SubtitleFiles.Clear();
            FragmentsToSkip.Clear();
            CurrentFragmentToSkip = null;
        }

        #endregion
    }
}
