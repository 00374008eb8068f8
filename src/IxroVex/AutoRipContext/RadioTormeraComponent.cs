using System.Threading.Tasks;
using BelsaTra.Utils;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// The radio component of the kernel: creates the radio business logic, joins it to the
    /// player and the dashboard, loads the recording timers and the first station list, and
    /// stops the radio at exit.
    /// </summary>
    public class RadioTormeraComponent : ITormeraComponent
    {
        private RadioBusinessLogic businessLogic;

        public RadioBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            BroadcastViewsMode.Instance.setConfig(RSConfigWrapper.Instance.getCommonConfig());
            businessLogic = new RadioBusinessLogic();
            businessLogic.Initialize(tormeraInterfaces);
            ItemDisplayAndPlayerBusinessLogic.Instance.registerItemDisplaySetter(businessLogic);
            // A licence change may take the recording right away: the radio then stops ripping.
            (tormeraInterfaces.getLicenseManager() as TormeraLicenseManager)?.addListener(new LicenseListener(businessLogic));
            return true;
        }

        /// <summary>
        /// Hands licence changes to the radio; an edition change restarts the program (the kernel
        /// does that), so it needs nothing here.
        /// </summary>
        private class LicenseListener : ITelveToLicenseManagerListener
        {
            private readonly RTBusinessLogic rtbl;

            public LicenseListener(RTBusinessLogic rtbl)
            {
                this.rtbl = rtbl;
            }

            public void onLicenseWasChanged(TormeraViewType newView)
            {
                rtbl.onLicenseChanged();
            }

            public void restartTormeraOnActiveViewChanged()
            {
            }
        }

        /// <summary>
        /// Loads the recording timers, the home list of stations and the favourite lists.
        /// </summary>
        public Task startUp()
        {
            if (businessLogic != null)
            {
                businessLogic.LoadRecordingJobs(GUIUtils.GetStringResource("RecordingTimer_UnknownStation", "Unknown station"));
                businessLogic.DataModel.IsMainInit = true;
                businessLogic.NewApiNavigateHome();
                Favorites.FavoritesDataModel.Instance.StartListening();
            }
            return Task.Delay(0);
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            if (businessLogic == null)
            {
                return;
            }
            switch (notification)
            {
                case ETormeraNotifications.AllComponentsInitialized:
                    var dashboard = IxroVexKernel.Instance?.ComponentsHost.getComponent<Dashboard.DashboardTormeraComponent>();
                    dashboard?.getBusinessLogic()?.setRadioBusinessLogic(businessLogic);
                    break;
                case ETormeraNotifications.AllOperationsStarted:
                    businessLogic.OnTormeraIsOperational();
                    break;
                case ETormeraNotifications.InternetReconnected:
                    businessLogic.refreshCurrentView();
                    break;
                case ETormeraNotifications.SystemSuspending:
                case ETormeraNotifications.TormeraClosing: // stop-all and exit
                    businessLogic.StopAllRipping();
                    break;
            }
        }

        void ITormeraComponent.uninitializeComponent()
        {
            if (businessLogic != null)
            {
                ItemDisplayAndPlayerBusinessLogic.Instance.unregisterItemDisplaySetter(businessLogic);
                businessLogic.OnTormeraIsClosing();
            }
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }
    }
}
