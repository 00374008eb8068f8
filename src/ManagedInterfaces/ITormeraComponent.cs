using System.Threading.Tasks;

namespace ManagedInterfaces
{
    /// <summary>
    /// A module (dashboard, TV, podcasts ...) that the kernel drives through its life cycle:
    /// initializeComponent, getInterfaces, initializeBussinessLogic, startUp, then
    /// notifications, and uninitializeComponent at the end.
    /// </summary>
    public interface ITormeraComponent
    {
        void initializeComponent(ITormeraSettings tormeraSettings);

        /// <summary>
        /// The component adds the interfaces it offers to other components to the collector.
        /// </summary>
        void getInterfaces(InterfacesCollector collector);

        /// <summary>
        /// Creates the component's business logic; false stops the start.
        /// </summary>
        bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE);

        Task startUp();

        void onNotificationFromKernel(ETormeraNotifications notification);

        void uninitializeComponent();

        /// <summary>
        /// Operations that other threads may call on the component; null when it has none.
        /// </summary>
        IComponentThreadSafeOperations getComponentThreadSafeOperations();
    }
}
