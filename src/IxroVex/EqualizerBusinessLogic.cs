using System;
using GlobalPlayer;

namespace IxroVex
{
    /// <summary>
    /// Applies the equalizer: the gains (dB per band) go to the audio engine while the equalizer
    /// is on, flat gains while it is off. The engine's players (radio and live streams) play
    /// through it; the browser TV player and the media file player do not. Creating it joins it
    /// to EqualizerDataModel.Instance.
    /// </summary>
    public class EqualizerBusinessLogic : IEqualizerBusinessLogic
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("Equalizer");

        private readonly EqualizerDataModel dataModel;
        private readonly Action<double[]> applyGains;

        /// <param name="applyGains">Hands the gains of the ten bands to the audio engine.</param>
        public EqualizerBusinessLogic(EqualizerDataModel dataModel, Action<double[]> applyGains)
        {
            this.dataModel = dataModel;
            this.applyGains = applyGains;
            dataModel.EqualizerBusinessLogic = this;
            apply();
        }

        public bool isEqualizerUsedByCurrentPlayingItem()
        {
            var controls = GlobalPlayerControlsDataModel.Instance;
            if (!controls.CurrentPlayingItem.IsPlaying)
                return true;
            if (controls.CurrentPlayingItem is Radio_LivingItemDisplayData)
                return true;
            return controls.PlayerKind == PlayerKind.MFCPlayer;
        }

        public void onActiveStatusChanged()
        {
            apply();
        }

        public void onVolumeValuesChanged()
        {
            apply();
        }

        private void apply()
        {
            var gains = new double[EqualizerDataModel.FrequencyBandsCount];
            if (dataModel.IsEqualizerActive)
                Array.Copy(dataModel.VolumeValues, gains, gains.Length);
            logger.Debug("equalizer " + (dataModel.IsEqualizerActive ? "on: " + dataModel.ValuesAsString : "off"));
            if (applyGains != null)
                applyGains(gains);
        }
    }
}
