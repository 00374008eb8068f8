/*
 * Bindable display of a remaining time, fed by DelayedTaskManager. Each UpdateTick formats a
 * number of seconds into TimeAsFormatedString using the format chosen at construction.
 */
using ManagedInterfaces;

namespace Capture
{
    public class TickBox : BindableObject
    {
        #region Properties
        private const string defaultTimeSpanFormat = @"hh\:mm\:ss"; //default should be: hh\:mm\:ss, alternative dd\:hh\:mm\:ss
        public int TotalTickCount
        {
            get => totalTickCount;
            private set => SetAndNotify(ref totalTickCount, value, nameof(TotalTickCount));
        }

        public int TickHours
        {
            get => tickHours;
            private set => SetAndNotify(ref tickHours, value, nameof(TickHours));
        }

        public int TickMinutes
        {
            get => tickMinutes;
            private set => SetAndNotify(ref tickMinutes, value, nameof(TickMinutes));
        }

        public int TickSeconds
        {
            get => tickSeconds;
            private set => SetAndNotify(ref tickSeconds, value, nameof(TickSeconds));

        }

        public string TimeAsFormatedString
        {
            get => timeAsFormatedString;
            private set => SetAndNotify(ref timeAsFormatedString, value, nameof(TimeAsFormatedString));

        }
        #endregion

        public TickBox(string timeFormat = null)
        {
            // A null or empty format falls back to hours, minutes and seconds.
            timeSpanFormat = string.IsNullOrEmpty(timeFormat) ? defaultTimeSpanFormat : timeFormat;
        }

        public void UpdateTick(double tick)
        {
            // Uses TimeSpan custom formatting, which shows only the hours component. 3725.4 gives
            // "01:02:05" with the fraction dropped. 90000 (25 hours) gives "01:00:00", because
            // days are not part of the default format.
            TimeAsFormatedString = System.TimeSpan.FromSeconds(tick).ToString(timeSpanFormat);
        }

        #region Member
        private int totalTickCount;
        private int tickHours;
        private int tickMinutes;
        private int tickSeconds;
        private string timeSpanFormat = string.Empty;
        private string timeAsFormatedString = string.Empty;
        #endregion
    }
}
