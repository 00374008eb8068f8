using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The user's station restrictions for browsing and for mass recording (lowest bitrate,
    /// countries, stream types, perfect-cut stations only), and the station counts the server
    /// reports for them. The config form is "key=value;key=value", lists comma separated.
    /// </summary>
    public class RadioStationsRestrictionsDataModel : BindableObject
    {
        private int totalStations;
        private int stationsAvailableForBrowsing;
        private int stationsAvailableForMassRecording;

        public RadioStationsRestrictionsDataModel(string cfg)
        {
            Countries = new List<string>();
            MassRippingGenres = new List<string>();
            LoadFromConfig(cfg);
        }

        public int MinBitrate { get; set; }
        public int MassRippingMinBitrate { get; set; }
        public List<string> Countries { get; private set; }
        public List<string> MassRippingGenres { get; private set; }
        public bool OnlyPerfectCutForMassRipping { get; set; }
        public bool IncludeAacStreams { get; set; } = true;

        public int TotalStations
        {
            get { return totalStations; }
            set { SetAndNotify(ref totalStations, value, "TotalStations"); }
        }

        public int StationsAvailableForBrowsing
        {
            get { return stationsAvailableForBrowsing; }
            set { SetAndNotify(ref stationsAvailableForBrowsing, value, "StationsAvailableForBrowsing"); }
        }

        public int StationsAvailableForMassRecording
        {
            get { return stationsAvailableForMassRecording; }
            set { SetAndNotify(ref stationsAvailableForMassRecording, value, "StationsAvailableForMassRecording"); }
        }

        /// <summary>
        /// Reads the restrictions from their config form; unknown keys and bad numbers are
        /// skipped, missing keys take their defaults.
        /// </summary>
        public void LoadFromConfig(string cfg)
        {
            MinBitrate = 0;
            MassRippingMinBitrate = 0;
            Countries.Clear();
            MassRippingGenres.Clear();
            OnlyPerfectCutForMassRipping = false;
            IncludeAacStreams = true;
            if (string.IsNullOrEmpty(cfg))
            {
                return;
            }
            foreach (var part in cfg.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = part.Substring(0, eq).Trim();
                string value = part.Substring(eq + 1).Trim();
                int n;
                switch (key)
                {
                    case "minBitrate":
                        if (int.TryParse(value, out n)) MinBitrate = n;
                        break;
                    case "massRippingMinBitrate":
                        if (int.TryParse(value, out n)) MassRippingMinBitrate = n;
                        break;
                    case "countries":
                        Countries.AddRange(splitList(value));
                        break;
                    case "massRippingGenres":
                        MassRippingGenres.AddRange(splitList(value));
                        break;
                    case "onlyPerfectCut":
                        OnlyPerfectCutForMassRipping = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "aac":
                        IncludeAacStreams = !(value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }
        }

        public string ToConfigString()
        {
            return string.Format("minBitrate={0};massRippingMinBitrate={1};countries={2};massRippingGenres={3};onlyPerfectCut={4};aac={5}",
                MinBitrate, MassRippingMinBitrate, string.Join(",", Countries), string.Join(",", MassRippingGenres),
                OnlyPerfectCutForMassRipping ? 1 : 0, IncludeAacStreams ? 1 : 0);
        }

        /// <summary>
        /// Adds the restrictions as query parameters: the browsing ones always, the mass
        /// recording ones when asked (the genre list only with restrictedMassRippingGenre).
        /// </summary>
        public void AddToParams(NameValueCollection parameters, bool restrictedMassRipping, bool restrictedMassRippingGenre)
        {
            if (MinBitrate > 0)
            {
                parameters.Add("minBitrate", MinBitrate.ToString());
            }
            if (Countries.Count > 0)
            {
                parameters.Add("countries", string.Join(",", Countries));
            }
            if (!IncludeAacStreams)
            {
                parameters.Add("excludeStreamTypes", ((int)eRadioStreamType.ICY_AAC).ToString());
            }
            if (restrictedMassRipping)
            {
                if (MassRippingMinBitrate > 0)
                {
                    parameters.Set("minBitrate", Math.Max(MinBitrate, MassRippingMinBitrate).ToString());
                }
                if (OnlyPerfectCutForMassRipping)
                {
                    parameters.Add("perfectCut", "1");
                }
                if (restrictedMassRippingGenre && MassRippingGenres.Count > 0)
                {
                    parameters.Add("genres", string.Join(",", MassRippingGenres));
                }
            }
        }

        private static IEnumerable<string> splitList(string value)
        {
            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v.Length > 0);
        }
    }
}
