/*
 * Singleton map from song ID to a pending TrackBaseRealignment message. Every add, fetch, remove
 * and clear runs under one private lock, so the map is never touched by two threads at once.
 */
using System.Collections.Generic;
using jData.events;

namespace IxroVex
{
    public class TrackCutRealignamentMessageMap
    {
        public static TrackCutRealignamentMessageMap Instance { get; private set; }
        
        static TrackCutRealignamentMessageMap()
        {
            Instance = new TrackCutRealignamentMessageMap();
        }

        private object _locker;
        private Dictionary<string, TrackBaseRealignment> _messageMap;

        private TrackCutRealignamentMessageMap()
        {
            this._messageMap = new Dictionary<string, TrackBaseRealignment>();
            this._locker = new object();   
        }        

        public void AddMessage(string songId, TrackBaseRealignment trackCutRealignament)
        {
            lock (_locker)
            {
                // Dictionary.Add throws ArgumentException when the song ID already has an entry,
                // so an existing message must be removed or taken first.
                this._messageMap.Add(songId, trackCutRealignament);
            }
        }

        public void RemoveMessage(string songId)
        {
            lock (_locker)
            {
                // Removing an ID that is not present does nothing.
                this._messageMap.Remove(songId);
            }
        }

        public bool GetRealignmentEvent(string songId, out TrackBaseRealignment ret, bool removeEvent)
        {
            lock (_locker)
            {
                bool retStatus = _messageMap.TryGetValue(songId, out ret);
                // With removeEvent true, a found entry is fetched and removed under the same lock,
                // so only one caller receives it.
                if (retStatus && removeEvent)
                {
                    _messageMap.Remove(songId);
                }
                return retStatus;
            }
        }

        public void CleanUp()
        {
            lock (_locker)
            {
                _messageMap.Clear();
            }
        }
    }
}
