using System;

namespace IxroVex.AudioCutter
{
    /// <summary>
    /// The playback position of the audio cutter's player moved: the new position and the length
    /// of what plays.
    /// </summary>
    public class PlaybackPositionChangedEventArgs : EventArgs
    {
        public PlaybackPositionChangedEventArgs(TimeSpan position, TimeSpan duration)
        {
            Position = position;
            Duration = duration;
        }

        public TimeSpan Position { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>Position as a fraction 0..1 of the duration (0 when the duration is unknown).</summary>
        public double Fraction
        {
            get { return Duration.TotalMilliseconds > 0 ? Math.Min(1.0, Position.TotalMilliseconds / Duration.TotalMilliseconds) : 0.0; }
        }
    }
}
