using System;
using System.Threading.Tasks;
using IxroVex;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace GlobalPlayer
{
    /// <summary>
    /// Joins the player side of the program at start: the encoding profiles (with their licence
    /// check) and file conversion, the equalizer, the live player, the TV browser player, the critical-operation
    /// registration of the TV and media file players, the podcast downloads of the
    /// post-processing queue, and - with a WPF application - the media file player and the
    /// player's position timer.
    /// </summary>
    public class PlayerTormeraComponent : ITormeraComponent
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("GlobalPlayer");

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            var encoding = EncodingProfilesDataModel.Instance as EncodingProfilesBusinessLogic ?? new EncodingProfilesBusinessLogic_Impl();
            encoding.checkIfCurrentProfilesAreValid();
            // The kernel has read the licences before the components start; tools without
            // licences leave the chosen profiles alone.
            if (LicensesManager.Instance != null)
                encoding.checkCurrentProfilesUnderCurrentLicense();

            var postProcessing = tormeraInterfaces?.getPostProcessing();
            new ConvertFilesBusinessLogic_Impl(postProcessing);
            var queue = postProcessing as PostProcessing.PostProcessingQueue;
            if (queue != null && queue.PodcastDownloadUrlResolver == null)
                queue.PodcastDownloadUrlResolver = IxroVex.TormeraServerAPI.BroadcastEpisodeAPI.getPodcastDownloadUrl;

            if (EqualizerDataModel.Instance.EqualizerBusinessLogic == null)
                new EqualizerBusinessLogic(EqualizerDataModel.Instance, LivePlayer.LivePlayerStandIn.setEqualizerGains);

            // The engine's live player plays library files, podcast episodes and the items of tabs
            // that play them themselves.
            PlayList.LivePlayerInstance = new LivePlayer.LivePlayerStandIn();

            if (TVProgramsPlayer.Instance.browserPlayer == null)
                TVProgramsPlayer.Instance.browserPlayer = new TVBrowserPlayer.TVBrowserPlayerStandIn();

            try
            {
                registerDisturbers(true);
            }
            catch (Exception ex)
            {
                logger.Info("players not registered for critical operations: " + ex.Message);
            }
            try
            {
                startWpfPlayer();
            }
            catch (Exception ex)
            {
                // No WPF here (tools, tests under Mono): the media file player stays off.
                logger.Info("media file player not started: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// The TV and media file players stop for the kernel's critical operations. (The kernel
        /// class needs WPF, so this is a method of its own.)
        /// </summary>
        private static void registerDisturbers(bool register)
        {
            var features = TormeraKernelBase.Features;
            if (features == null)
                return;
            if (register)
            {
                features.registerTormeraDisturber(TVProgramsPlayer.Instance);
                features.registerTormeraDisturber(MediaPlayerNET.Instance);
            }
            else
            {
                features.unregisterTormeraDisturber(TVProgramsPlayer.Instance);
                features.unregisterTormeraDisturber(MediaPlayerNET.Instance);
            }
        }

        /// <summary>
        /// Only with a WPF application: WPF's media player for local files, and the timer that
        /// reads the playing position.
        /// </summary>
        private static void startWpfPlayer()
        {
            if (System.Windows.Application.Current == null)
                return;
            UIDispatcher.Invoke(() =>
            {
                if (MediaPlayerNET.Instance.RealMediaPlayer == null)
                    MediaPlayerNET.Instance.RealMediaPlayer = new WpfMediaPlayer();
                GlobalPlayerControlsDataModel.Instance.startUpdateTimer();
                // Volume and mute reach the players as they change (nothing plays yet: the live player is the one made above).
                foreach (ItemPlayerBase player in new[] { MediaPlayerNET.Instance, TVProgramsPlayer.Instance, PlayList.LivePlayerInstance })
                    GlobalPlayerControlsDataModel.Instance.addVolumeControlListener(player);
            });
        }

        public Task startUp()
        {
            return Task.Delay(0);
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            // A new session may come with another licence: the encoding profiles follow it.
            if (notification == ETormeraNotifications.TormeraSessionChanged && LicensesManager.Instance != null)
                (EncodingProfilesDataModel.Instance as EncodingProfilesBusinessLogic)?.checkCurrentProfilesUnderCurrentLicense();
        }

        void ITormeraComponent.uninitializeComponent()
        {
            try
            {
                registerDisturbers(false);
            }
            catch (Exception ex)
            {
                logger.Info("players not unregistered: " + ex.Message);
            }
            TVProgramsPlayer.Instance.browserPlayer?.stop();
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }
    }
}
