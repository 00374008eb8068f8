using System;
using System.Xml.Serialization;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// One recording timer: a station recorded continuously from StartTime to EndTime, optionally
    /// repeated every day or week. Saved to the timers XML file; the stream item is resolved from
    /// the server after loading.
    /// </summary>
    public class RecordingTimerJob : BindableObject
    {
        public enum eRepeat { once, daily, weekly }

        private eRecordingTimerStatus recordingStatus = eRecordingTimerStatus.scheduled;
        private string stationName;
        private string trackId;

        public RecordingTimerJob()
        {
            JobID = Guid.NewGuid().ToString();
        }

        public RecordingTimerJob(RTStreamItem streamItem, DateTime startTime, DateTime endTime, eRepeat repeat, string comment)
            : this()
        {
            StreamItem = streamItem;
            StreamUID = streamItem != null ? streamItem.StreamUID : null;
            StationName = streamItem != null ? streamItem.StreamName : null;
            StartTime = startTime;
            EndTime = endTime;
            Repeat = repeat;
            Comment = comment;
        }

        public string JobID { get; set; }
        public string StreamUID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public eRepeat Repeat { get; set; }
        public string Comment { get; set; }
        /// <summary>A failure already shown to the user is not shown again.</summary>
        public bool FailureReported { get; set; }

        public string StationName
        {
            get { return stationName; }
            set { SetAndNotify(ref stationName, value, "StationName"); }
        }

        public eRecordingTimerStatus RecordingStatus
        {
            get { return recordingStatus; }
            set { SetAndNotify(ref recordingStatus, value, "RecordingStatus", "IsScheduled", "IsRunning"); }
        }

        /// <summary>Song ID of the track being recorded, for display.</summary>
        [XmlIgnore]
        public string TrackId
        {
            get { return trackId; }
            set { SetAndNotify(ref trackId, value, "TrackId"); }
        }

        [XmlIgnore]
        public RTStreamItem StreamItem { get; set; }

        [XmlIgnore]
        public bool IsScheduled
        {
            get { return RecordingStatus == eRecordingTimerStatus.scheduled; }
        }

        [XmlIgnore]
        public bool IsRunning
        {
            get { return RecordingStatus == eRecordingTimerStatus.running || RecordingStatus == eRecordingTimerStatus.starting; }
        }

        public bool ShouldStart(DateTime now)
        {
            return IsScheduled && StartTime <= now && now < EndTime;
        }

        public bool ShouldStop(DateTime now)
        {
            return IsRunning && now >= EndTime;
        }

        /// <summary>
        /// After a repeated job ends (or was missed), moves it to its next occurrence after now and
        /// schedules it again; returns false for a single job.
        /// </summary>
        public bool ScheduleNextOccurrence(DateTime now)
        {
            if (Repeat == eRepeat.once)
            {
                return false;
            }
            var step = Repeat == eRepeat.daily ? TimeSpan.FromDays(1) : TimeSpan.FromDays(7);
            while (EndTime <= now)
            {
                StartTime += step;
                EndTime += step;
            }
            RecordingStatus = eRecordingTimerStatus.scheduled;
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0} {1:g}-{2:t} ({3})", StationName, StartTime, EndTime, RecordingStatus);
        }
    }
}
