using ManagedInterfaces;
using System.Threading.Tasks;


namespace Dashboard
{
    /// <summary>
    /// Component hook: creates the business logic, starts the dashboard and joins it to the other
    /// tabs; the other interface members are no-ops.
    /// </summary>
    public class DashboardTormeraComponent : ITormeraComponent
    {
        private DashboardBusinessLogic businessLogic;

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        { }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        { }

        /// <summary>
        /// getBusinessLogic returns null until this has run.
        /// </summary>
        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new DashboardBusinessLogic(tormeraInterfaces);
            IxroVex.ItemDisplayAndPlayerBusinessLogic.Instance.registerItemDisplaySetter(businessLogic);
            return true;
        }

        /// <summary>
        /// Shows the home page, which is reloaded after a session change and when the internet is
        /// back; an already completed task is returned.
        /// </summary>
        public Task startUp()
        {
            // The home page is asked for once the other tabs' logics are joined (see below).
            if (businessLogic != null)
            {
                businessLogic.navigateHome();
                businessLogic.IsViewInitialized = true;
                IxroVex.InternetStatus.Instance.addInternetReconnectedAction(businessLogic.onInternetReconnected);
            }
            return Task.Delay(0);
        }

        /// <summary>
        /// Once every component exists, the dashboard is joined to the tabs whose items it shows
        /// (radio joins itself, capture is joined by the capture component).
        /// </summary>
        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            if (businessLogic == null || notification != ETormeraNotifications.AllComponentsInitialized)
                return;
            var components = IxroVex.IxroVexKernel.Instance?.ComponentsHost;
            businessLogic.setPodcastBusinessLogic(components?.getComponent<Podcast.PodcastTormeraComponent>()?.getBusinessLogic());
            businessLogic.setTVProgramsBusinessLogic(components?.getComponent<TVPrograms.TVProgramsTormeraComponent>()?.getBusinessLogic());
            // The dashboard's tiles are the list "next" and "previous" go through.
            var playlist = new GlobalPlayer.PlayList { Items = businessLogic.DataModel.Items };
            businessLogic.DataModel.PropertyChanged += (s, e) => { if (e.PropertyName == "Items") playlist.Items = businessLogic.DataModel.Items; };
            businessLogic.setPlaylist(playlist);
        }

        void ITormeraComponent.uninitializeComponent()
        { }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }

        public DashboardBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
    }
}
