using System;
using System.Threading.Tasks;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Kernel component of the capture area: creates the capture manager (CaptureDataModel with
    /// its engine), offers it to the other components as ICaptureDataModel, loads the server's
    /// capture-session data and starts and stops the capture operations with the program.
    /// </summary>
    public class CaptureTormeraComponent : ITormeraComponent
    {
        private readonly ICaptureAudioConfig audioConfig;
        private readonly ICaptureVideoConfig videoConfig;
        private readonly Func<string> captureSessionsDataProvider;
        private CaptureDataModel dataModel;

        /// <param name="audioConfig">settings of the audio capture</param>
        /// <param name="videoConfig">settings of the video capture</param>
        /// <param name="captureSessionsDataProvider">gives the server's capture-session data (JSON, see
        /// SiteHintHelper.ParseCaptureSessionsData); may be null</param>
        public CaptureTormeraComponent(ICaptureAudioConfig audioConfig, ICaptureVideoConfig videoConfig, Func<string> captureSessionsDataProvider)
        {
            this.audioConfig = audioConfig;
            this.videoConfig = videoConfig;
            this.captureSessionsDataProvider = captureSessionsDataProvider;
        }

        /// <summary>
        /// Null until initializeComponent ran.
        /// </summary>
        public CaptureDataModel DataModel
        {
            get { return dataModel; }
        }

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
            var outputFolder = GenUtils.GetLocalAppDataFolder("Capture");
            dataModel = new CaptureDataModel(audioConfig, videoConfig, outputFolder);
            // the settings are registered by now: the kernel's prepare registers them before the components initialise
            dataModel.ReportProblemBaseUrl = ManagedConfig.FeedbackConfig.Instance.Url_UserFeedback;
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
            if (dataModel != null)
            {
                collector.addInterface<ICaptureDataModel>(dataModel);
            }
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            if (dataModel != null)
            {
                dataModel.PostProcessing = tormeraInterfaces.getPostProcessing();
            }

            return dataModel != null;
        }

        /// <summary>
        /// Loads the capture-session data (sites, help texts) and starts the capture operations.
        /// </summary>
        public Task startUp()
        {
            return Task.Run(() =>
            {
                if (dataModel == null)
                {
                    return;
                }

                try
                {
                    if (captureSessionsDataProvider != null)
                    {
                        dataModel.LoadCaptureSessionsData(captureSessionsDataProvider());
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "CaptureTormeraComponent.startUp(): capture-session data: " + e.Message);
                }

                dataModel.StartOperations();
            });
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            if (dataModel == null)
            {
                return;
            }

            switch (notification)
            {
                case ETormeraNotifications.AllComponentsInitialized:
                    try
                    {
                        joinOtherAreas();
                    }
                    catch (Exception e)
                    {
                        // e.g. no WPF (the kernel and TV player types cannot be loaded)
                        Logger.Instance().WriteLog(LogLevels.logERROR, "CaptureTormeraComponent: capture not joined to dashboard/TV: " + e.Message);
                    }

                    break;

                case ETormeraNotifications.SystemSuspending:
                case ETormeraNotifications.TormeraClosing:
                    // A recording cannot go on while the system sleeps or the program closes.
                    dataModel.AudioDataModel.StopAll();
                    dataModel.VideoDataModel.StopAll();
                    break;

                case ETormeraNotifications.InternetReconnected:
                    if (captureSessionsDataProvider != null)
                    {
                        Task.Run(() => dataModel.LoadCaptureSessionsData(captureSessionsDataProvider()));
                    }

                    break;
            }
        }

        /// <summary>
        /// The dashboard's capture tiles and the TV tab's recording use the capture manager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void joinOtherAreas()
        {
            var dashboard = IxroVex.IxroVexKernel.Instance?.ComponentsHost.getComponent<Dashboard.DashboardTormeraComponent>();
            dashboard?.getBusinessLogic()?.setCaptureInterface(dataModel);
            IxroVex.TVProgramsPlayer.Instance.setCaptureVideoDataModel(dataModel.VideoDataModel);
        }

        void ITormeraComponent.uninitializeComponent()
        {
            if (dataModel != null)
            {
                dataModel.StopOperations();
                dataModel.Dispose();
            }
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }
    }
}
