/*
 * Holds the shared equalizer settings: an on/off flag and ten band gains limited to plus or minus
 * 12. The settings are bindable for the UI and mirrored to an optional business-logic object that
 * is told about each change. A timer debounces player start events, so the model decides two
 * seconds after the last start whether the current item uses the equalizer. The gains can be read
 * and written as an array, or as a space-separated invariant-culture string for storage.
 */
using ManagedInterfaces;
using System;
using System.Globalization;
using System.Linq;

namespace IxroVex
{
    public class EqualizerDataModel : BindableObject
    {
        /// <summary>
        /// The single shared instance, created by the static constructor; the constructor is
        /// protected.
        /// </summary>
        public static EqualizerDataModel Instance { get; private set; }

        static EqualizerDataModel()
        {
            Instance = new EqualizerDataModel();
        }

        /// <summary>
        /// Restarted by every onPlayingStarted call; its Elapsed handler makes the delayed query to
        /// the business logic.
        /// </summary>
        private System.Timers.Timer playingStartedTimer = new System.Timers.Timer();

        private Boolean isEqualizerActive = false;

        /// <summary>
        /// Starts as true, so the equalizer counts as used until the business logic says otherwise.
        /// </summary>
        private bool isUsedByCurrentPlayingItem = true;

        /// <summary>
        /// region constants
        /// </summary>
        public const double MaxValue = 12.0;
        public const int FrequencyBandsCount = 10;
        public enum State
        {
            EqualizerOff,
            EqualizerOnButUnused,
            EqualizerOnAndUsed
        }

        /// <summary>
        /// region internal fields
        /// </summary>
        private double[] volumeValues = new double[FrequencyBandsCount];


        protected EqualizerDataModel()
        {
            // Stays null until it is assigned from outside; every call into it checks for null
            // first.
            EqualizerBusinessLogic = null;

            // initialize volume values array
            for (int i = 0; i < FrequencyBandsCount; i++)
            {
                volumeValues[i] = 0.0;
            }

            playingStartedTimer.Elapsed += new System.Timers.ElapsedEventHandler(playingStartedTimer_Elapsed);
        }


        #region PublicProperties

        /// <summary>
        /// property business logic
        /// </summary>
        public IEqualizerBusinessLogic EqualizerBusinessLogic { get; set; }


        public bool IsUsedByCurrentPlayingItem
        {
            get { return isUsedByCurrentPlayingItem; }
            private set { SetAndNotify(ref isUsedByCurrentPlayingItem, value, "IsUsedByCurrentPlayingItem"); }
        }

        public void onPlayingStarted()
        {
            /* note: Our players support playlists or play directly from (e.g. Online-) sources.
             * Therefore, they send their STARTED event on the beginning of EACH media entry, i.e multiple times.
			*/
            playingStartedTimer.Stop();
            // Each start marks the item as using the equalizer at once and restarts the 2000 ms
            // timer, so a burst of STARTED events leads to one query, made 2 s after the last of
            // them.
            IsUsedByCurrentPlayingItem = true;

            playingStartedTimer.Interval = 2000;
            playingStartedTimer.Start();
        }

        private void playingStartedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            playingStartedTimer.Stop();
            // Without business logic, the item is taken as using the equalizer.
            IsUsedByCurrentPlayingItem = EqualizerBusinessLogic?.isEqualizerUsedByCurrentPlayingItem() ?? true;
        }


        public Boolean IsEqualizerActive
        {
            get { return isEqualizerActive; }

            set
            {
                // Assigning the current value does nothing, so no notification or callback fires.
                if (isEqualizerActive != value)
                {
                    isEqualizerActive = value;

                    Notify("IsEqualizerActive");

                    if (EqualizerBusinessLogic != null)
                    {
                        EqualizerBusinessLogic.onActiveStatusChanged();
                    }
                }
            }
        }

        public double[] VolumeValues
        {
            get
            {
                // Returns the internal array itself; writes into it bypass the checks and
                // notifications of the setter.
                return volumeValues;
            }

            set
            {
                bool changed = false;

                if (value != null)
                {
                    // Each band is checked on its own: NaN or a magnitude above MaxValue is
                    // skipped while the other bands still apply. For example, {3, 20, NaN} sets
                    // band 0 to 3 and leaves bands 1 and 2 as they were. Entries beyond the tenth
                    // are ignored, and a shorter array updates only its leading bands.
                    for (int i = 0; i < FrequencyBandsCount && i < value.Length; i++)
                    {
                        double newValue = value[i];
                        if ((!double.IsNaN(newValue))
                            && (Math.Abs(newValue) <= MaxValue)
                            && (volumeValues[i] != newValue))
                        {
                            // value has changed
                            changed = true;

                            // take over new value
                            volumeValues[i] = newValue;
                        }
                    }

                    // One notification and one callback per assignment, however many bands
                    // changed; null or unchanged input raises none.
                    if (changed)
                    {
                        Notify("VolumeValues");

                        if (EqualizerBusinessLogic != null)
                        {
                            EqualizerBusinessLogic.onVolumeValuesChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// property string conversion
        /// </summary>
        public string ValuesAsString
        {
            // current values as string
            get
            {
                // For example, gains 1.5 and -3 followed by eight zeros give '1.5 -3 0 0 0 0 0 0 0
                // 0', whatever the UI culture.
                return string.Join(" ", volumeValues.Select(value => { return value.ToString(CultureInfo.InvariantCulture); }).ToArray());
            }

            // set current values from string
            set
            {
                // Splits on single spaces, so two spaces in a row give an empty entry that reads
                // as 0 and shifts the later values one band along.
                string[] valuesAsString = value.Split(new char[] { ' ' });

                // convert values and store them
                for (int i = 0; i < FrequencyBandsCount; i++)
                {
                    double volumeValue = 0.0;
                    // Any band with no entry or an unparsable entry becomes 0, so '1.5 x' gives
                    // 1.5, 0 and eight zeros. Values go straight into the array, with no range
                    // check and no notification.
                    if (i < valuesAsString.Length
                            && Double.TryParse(valuesAsString[i], NumberStyles.Float, CultureInfo.InvariantCulture, out volumeValue))
                    {
                        volumeValues[i] = volumeValue;
                    }
                    else
                    {
                        volumeValues[i] = 0.0;
                    }
                }
            }
        }

        #endregion

        #region PublicFunctions

        /// <summary>
        /// Function ResetAllValues
        /// Sets all volume values to zero
        /// Triggers a volume values notification and notifies the business logic
        /// </summary>
        public void resetAllValues()
        {
            for (int i = 0; i < FrequencyBandsCount; i++)
            {
                volumeValues[i] = 0.0;
            }

            // Notifies and calls the business logic even when all bands were already zero.
            Notify("VolumeValues");

            if (EqualizerBusinessLogic != null)
            {
                EqualizerBusinessLogic.onVolumeValuesChanged();
            }
        }
        #endregion
    }
}
