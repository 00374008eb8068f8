using ManagedInterfaces;
using System.Threading.Tasks;


namespace Dashboard
{
    /// <summary>
    /// Component hook whose only work is creating the business logic; the other interface members
    /// are no-ops.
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
            return true;
        }

        /// <summary>
        /// Nothing to start, so an already completed task is returned.
        /// </summary>
        public Task startUp()
        {
            return Task.Delay(0);
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        { }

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
