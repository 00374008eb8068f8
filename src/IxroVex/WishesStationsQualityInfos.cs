/*
 * Holds the station-quality filters for wish hunting as bindable properties. These are a
 * complete-songs-only flag, plus an on/off switch and a minimum bitrate for each of MP3, AAC and
 * WMA. loadFromRegistry and saveToRegistry copy every value from and to the
 * WishlistJobSettingsConfig singleton. The copy constructor duplicates another instance.
 * formatForFulfillmentJob turns the enabled formats into the per-format minimum-bitrate map of a
 * RecordRadio fulfillment job. Every setter goes through SetAndNotify, so bound views are notified
 * when a value changes.
 */
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using ManagedConfig;
using BelsaTra.Utils;
using jData.wishlist;
using BindableObject = ManagedInterfaces.BindableObject;

namespace IxroVex
{
    public class WishesStationsQualityInfos : BindableObject
    {
        /// <summary>
        /// These field initializers are the values used until loadFromRegistry or the copy
        /// constructor overwrites them: perfect-cut filtering is off, all three formats are
        /// enabled, MP3 needs at least 128 and AAC and WMA need at least 96.
        /// </summary>
        private bool wishHuntPerfectCutOnly = false;

        private bool enableMP3WishHunting = true;
        private int minMP3Bitrate = 128;

        private bool enableAACWishHunting = true;
        private int minAACBitrate = 96;

        private bool enableWMAWishHunting = true;
        private int minWMABitrate = 96;

        public WishesStationsQualityInfos() {}

        /// <summary>
        /// Values are copied through the property setters, so change notifications are raised.
        /// other must not be null.
        /// </summary>
        public WishesStationsQualityInfos(WishesStationsQualityInfos other)
        {
            this.WishHuntPerfectCutOnly = other.WishHuntPerfectCutOnly;

            this.EnableMP3WishHunting = other.EnableMP3WishHunting;
            this.MinMP3Bitrate = other.MinMP3Bitrate;
            
            this.EnableAACWishHunting = other.EnableAACWishHunting;
            this.MinAACBitrate = other.MinAACBitrate;

            this.EnableWMAWishHunting = other.EnableWMAWishHunting;
            this.MinWMABitrate = other.MinWMABitrate;
        }

        public void loadFromRegistry()
        {
            // Reads the singleton through the setters, so any bound view updates to the stored
            // configuration.
            this.WishHuntPerfectCutOnly = WishlistJobSettingsConfig.Instance.RecordOnlyStationsThatProvideCompleteSongs;

            this.EnableMP3WishHunting = WishlistJobSettingsConfig.Instance.UseMP3RadioStations;
            this.MinMP3Bitrate        = WishlistJobSettingsConfig.Instance.MinimumBitrateMP3;

            this.EnableAACWishHunting = WishlistJobSettingsConfig.Instance.UseAACRadioStations;
            this.MinAACBitrate        = WishlistJobSettingsConfig.Instance.MinimumBitrateAAC;
            
            this.EnableWMAWishHunting = WishlistJobSettingsConfig.Instance.UseWMARadioStations;
            this.MinWMABitrate        = WishlistJobSettingsConfig.Instance.MinimumBitrateWMA;
        }

        public void saveToRegistry()
        {
            // Writes back the same seven values that loadFromRegistry reads, so a save followed by
            // a load gives back the same settings.
            WishlistJobSettingsConfig.Instance.RecordOnlyStationsThatProvideCompleteSongs = this.WishHuntPerfectCutOnly;
            
            WishlistJobSettingsConfig.Instance.UseMP3RadioStations  = this.EnableMP3WishHunting;
            WishlistJobSettingsConfig.Instance.MinimumBitrateMP3    = this.MinMP3Bitrate;

            WishlistJobSettingsConfig.Instance.UseAACRadioStations  = this.EnableAACWishHunting;
            WishlistJobSettingsConfig.Instance.MinimumBitrateAAC    = this.MinAACBitrate;

            WishlistJobSettingsConfig.Instance.UseWMARadioStations  = this.EnableWMAWishHunting;
            WishlistJobSettingsConfig.Instance.MinimumBitrateWMA    = this.MinWMABitrate;
        }

        public bool WishHuntPerfectCutOnly
        {
            get { return wishHuntPerfectCutOnly; }
            set { SetAndNotify(ref wishHuntPerfectCutOnly, value); }
        }

        /// MP3
        public bool EnableMP3WishHunting
        {
            get { return enableMP3WishHunting; }
            set { SetAndNotify(ref enableMP3WishHunting, value); }
        }
        public int MinMP3Bitrate
        {
            get { return minMP3Bitrate; }
            set { SetAndNotify(ref minMP3Bitrate, value); }
        }
        /// AAC
        public bool EnableAACWishHunting
        {
            get { return enableAACWishHunting; }
            set { SetAndNotify(ref enableAACWishHunting, value); }
        }
        public int MinAACBitrate
        {
            get { return minAACBitrate; }
            set { SetAndNotify(ref minAACBitrate, value); }
        }
        /// WMA
        public bool EnableWMAWishHunting
        {
            get { return enableWMAWishHunting; }
            set { SetAndNotify(ref enableWMAWishHunting, value); }
        }
        public int MinWMABitrate
        {
            get { return minWMABitrate; }
            set { SetAndNotify(ref minWMABitrate, value); }
        }

        public List<int> MinBitrateValues
        {
            // Returns whatever BitrateValueList.getBitrateList gives on each read; nothing is
            // cached in this class.
            get { return Utils.BitrateValueList.getBitrateList(); }
        }

        public bool allFormatsAreDisabled()
        {
            // Reads the backing fields directly. The result is true only when MP3, AAC and WMA are
            // all switched off.
            return !enableMP3WishHunting && !enableWMAWishHunting && !enableAACWishHunting;
        }

        public FulfillmentJob.RecordRadio.FormatToMinumumBitrate formatForFulfillmentJob()
        {
            // A disabled format is never assigned here, so it keeps whatever default
            // FormatToMinumumBitrate gives that member.
            var formats = new FulfillmentJob.RecordRadio.FormatToMinumumBitrate();

            if (this.EnableMP3WishHunting)
                formats.mp3 = System.Math.Max(0, this.MinMP3Bitrate);

            if (this.EnableAACWishHunting)
                formats.aac = System.Math.Max(0, this.MinAACBitrate);

            if (this.EnableWMAWishHunting)
                formats.wma = System.Math.Max(0, this.MinWMABitrate);

            return formats;
        }
    }
}
