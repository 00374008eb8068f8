using System;

namespace GlobalPlayer
{
    /// <summary>
    /// The IMediaPlayer the program creates for MediaPlayerNET: WPF's media player (Windows Media
    /// Foundation underneath), which plays local video and audio files. Create it on the UI
    /// thread; its video is shown through a VideoDrawing or MediaElement bound to Player.
    /// </summary>
    public class WpfMediaPlayer : IMediaPlayer
    {
        private readonly System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();
        private bool isPlaying;

        public WpfMediaPlayer()
        {
            player.MediaEnded += (s, e) => isPlaying = false;
            player.MediaFailed += (s, e) => isPlaying = false;
        }

        public System.Windows.Media.MediaPlayer Player
        {
            get { return player; }
        }

        /// <summary>
        /// Opens the file; null or empty closes the current one.
        /// </summary>
        public string FilePath
        {
            set
            {
                isPlaying = false;
                if (string.IsNullOrEmpty(value))
                    player.Close();
                else
                    player.Open(new Uri(value, UriKind.Absolute));
            }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        public TimeSpan CurrentPosition
        {
            get { return player.Position; }
            set { player.Position = value; }
        }

        /// <summary>
        /// Zero until the file is opened far enough to know its length.
        /// </summary>
        public TimeSpan Duration
        {
            get { return player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : TimeSpan.Zero; }
        }

        /// <summary>
        /// 0..1.
        /// </summary>
        public double Volume
        {
            get { return player.Volume; }
            set { player.Volume = Math.Max(0, Math.Min(1, value)); }
        }

        public void Play()
        {
            player.Play();
            isPlaying = true;
        }

        public void Stop()
        {
            player.Stop();
            isPlaying = false;
        }

        public void Pause()
        {
            player.Pause();
            isPlaying = false;
        }
    }
}
