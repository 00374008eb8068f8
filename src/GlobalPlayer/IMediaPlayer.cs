using System;

namespace GlobalPlayer
{
    /// <summary> Defines common interface of all media player class. </summary>
    public interface IMediaPlayer
    {        
        /// <summary>
        /// FilePath has only a setter, so callers have to keep the path themselves if they need it
        /// later.
        /// </summary>
        String FilePath { set; }
        bool IsPlaying { get; }

        /// <summary>
        /// Position and Duration use TimeSpan, so positions compare directly with the duration.
        /// </summary>
        TimeSpan CurrentPosition { get; set; }
        TimeSpan Duration { get; }
        double Volume { get; set; }

        void Play();
        void Stop();
        void Pause();
    }
}
