using System;
using ManagedInterfaces;

namespace ManagedConfig
{
    /// <summary>
    /// The program's settings as one ITormeraConfig: hands out the live setting groups that the
    /// kernel's services use. RegisterAllConfigValues registers the defaults of every settings
    /// class; the start calls it once, before any setting is read.
    /// </summary>
    public class RSConfigWrapper : ITormeraConfig
    {
        static RSConfigWrapper()
        {
            Instance = new RSConfigWrapper();
        }

        public static RSConfigWrapper Instance { get; private set; }

        private RSConfigWrapper()
        {
        }

        public ICommonConfig getCommonConfig()
        {
            return CommonConfig.Instance;
        }

        public IAutoRipConfig getAutoRipConfig()
        {
            return AutoRipConfig.Instance;
        }

        /// <summary>
        /// Calls RegisterConfigValues on the live instance of every settings class, so each key
        /// has its default and each class knows its sections for IsKeyMine.
        /// </summary>
        public static void RegisterAllConfigValues()
        {
            CommonConfig.Instance.RegisterConfigValues();
            AutoRipConfig.Instance.RegisterConfigValues();
            VisibleTabsConfig.Instance.RegisterConfigValues();
            FeedbackConfig.Instance.RegisterConfigValues();
            ConfigUpdate.Instance.RegisterConfigValues();
            EncodingProfilesConfig.Instance.RegisterConfigValues();
            PostProcessingConfig.Instance.RegisterConfigValues();
            WishlistJobSettingsConfig.Instance.RegisterConfigValues();
            CMusicFinderConfig.Instance.RegisterConfigValues();
            TVProgramsConfig.Instance.RegisterConfigValues();
            MediaManagerConfig.Instance.RegisterConfigValues();
            CSearchMusicConfig.Instance.RegisterConfigValues();
            CaptureConfig.Instance.RegisterConfigValues();
            CaptureAudioConfig.Instance.RegisterConfigValues();
            CaptureVideoConfig.Instance.RegisterConfigValues();
            NotifierConfig.Instance.RegisterConfigValues();
            PlayerConfig.Instance.RegisterConfigValues();
            PodcastConfig.Instance.RegisterConfigValues();
            RadioConfig.Instance.RegisterConfigValues();
        }
    }
}
