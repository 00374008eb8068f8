using System.Threading.Tasks;
using ManagedInterfaces;

namespace DVDRip
{
    /// <summary>
    /// Component of the DVD rip tab: creates the wizard's business logic with the ripping engine.
    /// The tab opens a drive with getBusinessLogic().openDrive("D:").
    /// </summary>
    public class DVDRipTormeraComponent : ITormeraComponent
    {
        private DVDRipBusinessLogic businessLogic;

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new DVDRipBusinessLogic(new DVDRipper.DvdRipperEngineStandIn());
            return true;
        }

        public Task startUp()
        {
            return Task.Delay(0);
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            // A rip in progress ends with the program or the system's sleep.
            if (businessLogic != null && (notification == ETormeraNotifications.TormeraClosing || notification == ETormeraNotifications.SystemSuspending))
                businessLogic.stopRipping();
        }

        void ITormeraComponent.uninitializeComponent()
        {
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }

        /// <summary>
        /// Null until the kernel initialised the component.
        /// </summary>
        public DVDRipBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
    }
}
