// Stands in for the engine's live player (the unmanaged engine's MFC player, an MfcLivePlayerBase,
// that plays library and captured files, podcast episodes and streams, and hands the items of tabs that play
// them themselves to their ICustomLivePlayer). It plays no audio or video: it reports playing for a
// source that exists (a file on disk, an http(s) URL, an item the tab's player accepted), lets the
// time run on from the start, follows pause and seek, and reports the end of a source whose length
// it was told (PlayFile with a length) once that time has passed.
using System;
using System.IO;
using GlobalPlayer;
using IxroVex;
using ManagedInterfaces;

namespace LivePlayer
{
    public class LivePlayerStandIn : MfcLivePlayerBase
    {
        private readonly object syncObject = new object();
        private string currentSource;
        private double lengthSeconds;
        private DateTime startedAt;
        private double playedBeforePause;
        private bool paused;

        protected override bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            if (customLivePlayer != null)
            {
                if (!customLivePlayer.PlayItem(item))
                    return false;
                return start(item.Id4Logging, 0);
            }

            var track = item as GlobalTrackItemDisplayData;
            if (track != null)
                return PlayFile(track.FilePath);

            var captured = item as Capture.CapturedItem;
            if (captured != null)
                return PlayFile(captured.CoreItem.FilePath);

            var episode = item as Podcast_LivingItemDisplayData;
            if (episode != null)
            {
                string url = IxroVex.TormeraServerAPI.BroadcastEpisodeAPI.getPodcastDownloadUrl(episode.EpisodeUID);
                return isWebUrl(url) && start(url, 0);
            }
            return false;
        }

        private static bool isWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private bool start(string source, double length)
        {
            lock (syncObject)
            {
                currentSource = source;
                lengthSeconds = length;
                startedAt = DateTime.UtcNow;
                playedBeforePause = 0;
                paused = false;
            }
            playerDataModel.setCurrentItemIsSeekable(length > 0);
            playerDataModel.setTotalTime((int)length);
            playerDataModel.setPlayingState(PlayingStateType.Playing);
            return true;
        }

        public override bool PlayFile(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath) && start(filePath, 0);
        }

        /// <summary>
        /// A file whose length is known ends by itself after that time.
        /// </summary>
        public bool PlayFile(string filePath, double lengthSeconds)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath) && start(filePath, lengthSeconds);
        }

        public override bool PlayStream(IMoFileSynchronizer moFileDownloader)
        {
            return moFileDownloader != null && start(moFileDownloader.ToString(), 0);
        }

        protected override void stopActualPlayer()
        {
            lock (syncObject)
                currentSource = null;
        }

        private double played()
        {
            return paused ? playedBeforePause : playedBeforePause + (DateTime.UtcNow - startedAt).TotalSeconds;
        }

        public override void pauseOrResumePlaying()
        {
            lock (syncObject)
            {
                if (currentSource == null)
                    return;
                if (paused)
                {
                    startedAt = DateTime.UtcNow;
                    paused = false;
                }
                else
                {
                    playedBeforePause = played();
                    paused = true;
                }
            }
            playerDataModel.setPlayingState(paused ? PlayingStateType.Paused : PlayingStateType.Playing);
        }

        public override bool CanSeekWhilePaused
        {
            get { return true; }
        }

        protected override bool seekTo(double percent)
        {
            lock (syncObject)
            {
                if (currentSource == null || lengthSeconds <= 0)
                    return false;
                playedBeforePause = lengthSeconds * percent / 100.0;
                startedAt = DateTime.UtcNow;
            }
            return true;
        }

        public override void updateTimeAndPosition()
        {
            if (!CanAutoUpdateTimeAndPosition)
                return;
            double time, length;
            lock (syncObject)
            {
                if (currentSource == null)
                    return;
                time = played();
                length = lengthSeconds;
            }
            playerDataModel.setCurrentTime((int)time);
            if (length > 0)
            {
                playerDataModel.SeekPosition = Math.Min(100.0, 100.0 * time / length);
                if (time >= length)
                    ItemDisplayAndPlayerBusinessLogic.trackEnded(this, SolneTor.TrackEndState.FinishedOk);
            }
        }

        /// <summary>
        /// The engine applies the equalizer to all it plays: it keeps the gains (dB per band)
        /// handed on last.
        /// </summary>
        public static double[] EqualizerGains { get; private set; }

        public static void setEqualizerGains(double[] gains)
        {
            EqualizerGains = gains;
        }
    }
}
