// Stands in for the TV tab's embedded browser player (a web page that plays the TV stream). It
// plays nothing: for a well-formed http(s) URL it reports playing from the next position update
// on, with the time running on, and follows pause, seek, volume and mute as the page would.
using System;
using GlobalPlayer;
using IxroVex;

namespace TVBrowserPlayer
{
    public class TVBrowserPlayerStandIn : ITVBrowserPlayer
    {
        private readonly object syncObject = new object();
        private string currentUrl;
        private DateTime startedAt;
        private double playedSecondsBeforePause;
        private bool isPaused;

        public int Volume { get; private set; } = 100;
        public bool IsMuted { get; private set; }
        public bool IsZoomedIn { get; private set; }

        public bool play(string url)
        {
            Uri uri;
            lock (syncObject)
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    currentUrl = null;
                    return false;
                }
                currentUrl = url;
                startedAt = DateTime.UtcNow;
                playedSecondsBeforePause = 0;
                isPaused = false;
                return true;
            }
        }

        public void stop()
        {
            lock (syncObject)
            {
                currentUrl = null;
                isPaused = false;
            }
        }

        public void setZoomInState(bool zoomIn)
        {
            IsZoomedIn = zoomIn;
        }

        private double playedSeconds()
        {
            return isPaused ? playedSecondsBeforePause : playedSecondsBeforePause + (DateTime.UtcNow - startedAt).TotalSeconds;
        }

        /// <summary>
        /// A stream has no end: playEnded is only true when nothing is loaded.
        /// </summary>
        public void updateTimeAndPosition(PlayerDataModel playerDataModel, out bool playEnded)
        {
            lock (syncObject)
            {
                if (currentUrl == null)
                {
                    playEnded = true;
                    return;
                }
                playEnded = false;
                playerDataModel.setPlayingState(isPaused ? PlayingStateType.Paused : PlayingStateType.Playing);
                playerDataModel.setCurrentTime((int)playedSeconds());
                playerDataModel.setTotalTime(0);
            }
        }

        public void pauseOrResumePlaying()
        {
            lock (syncObject)
            {
                if (currentUrl == null)
                    return;
                if (isPaused)
                {
                    startedAt = DateTime.UtcNow;
                    isPaused = false;
                }
                else
                {
                    playedSecondsBeforePause = playedSeconds();
                    isPaused = true;
                }
            }
        }

        /// <summary>
        /// A stream without a known length cannot be positioned.
        /// </summary>
        public bool seekTo(double percent)
        {
            return false;
        }

        public void setMuted(bool muted)
        {
            IsMuted = muted;
        }

        public void setVolume(int volumePercent)
        {
            Volume = Math.Max(0, Math.Min(100, volumePercent));
        }
    }
}
