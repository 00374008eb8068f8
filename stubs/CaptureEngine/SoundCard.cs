// Stands in for the sound card of the capture engine: the signal of each player stream it
// records (no audio is read), and mute and volume of the capture features.
using System;
using System.Collections.Generic;

namespace CaptureEngine
{
    public class SoundCard
    {
        private class StreamData
        {
            public int Level;
            public DateTime LastData;
        }

        /// <summary>Stream id of the single stream when player instances are not told apart.</summary>
        public const int AnyStream = -1;

        private readonly object soundLock = new object();
        private readonly Dictionary<int, StreamData> streams = new Dictionary<int, StreamData>();
        private readonly Dictionary<int, bool> mutedFeatures = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> volumeLevels = new Dictionary<int, int>();

        /// <summary>
        /// Data arrived for a stream (process id) at the given level 0..100.
        /// </summary>
        public void SetStreamData(int streamId, int level)
        {
            lock (soundLock)
            {
                var data = new StreamData { Level = Math.Max(0, Math.Min(100, level)), LastData = DateTime.Now };
                streams[streamId] = data;
                streams[AnyStream] = data;
            }
        }

        public void ClearStreamData(int streamId)
        {
            lock (soundLock)
                streams.Remove(streamId);
        }

        public void RemoveStream(int streamId)
        {
            ClearStreamData(streamId);
        }

        /// <summary>
        /// Last level of a stream and when it came; false when no data came for it.
        /// AnyStream gives the latest data of any stream.
        /// </summary>
        public bool TryGetStreamData(int streamId, out int level, out DateTime lastData)
        {
            lock (soundLock)
            {
                StreamData data;
                if (streams.TryGetValue(streamId, out data))
                {
                    level = data.Level;
                    lastData = data.LastData;
                    return true;
                }
            }

            level = 0;
            lastData = DateTime.MinValue;
            return false;
        }

        public bool IsMuted(int feature)
        {
            lock (soundLock)
            {
                bool muted;
                return mutedFeatures.TryGetValue(feature, out muted) && muted;
            }
        }

        public void SetMuted(int feature, bool muted)
        {
            lock (soundLock)
                mutedFeatures[feature] = muted;
        }

        /// <summary>
        /// Volume of a feature, 0..100; 100 until set.
        /// </summary>
        public int GetVolumeLevel(int feature)
        {
            lock (soundLock)
            {
                int level;
                return volumeLevels.TryGetValue(feature, out level) ? level : 100;
            }
        }

        public void SetVolumeLevel(int feature, int level)
        {
            lock (soundLock)
                volumeLevels[feature] = Math.Max(0, Math.Min(100, level));
        }
    }
}
