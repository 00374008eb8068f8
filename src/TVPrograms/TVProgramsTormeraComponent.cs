using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using BelsaTra.RSControls;
using jData;
using IxroVex.Utils;
using jData.broadcast.tv;
using System.Threading.Tasks;
using IxroVex.TormeraServerAPI;
using IxroVex.ConversationPlayerIcons;

namespace TVPrograms
{
    public class TVProgramsTormeraComponent : ITormeraComponent
    {
        private TVProgramsBusinessLogic businessLogic;

        #region TVProgramsTormeraComponent Members

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            // The business logic is built here rather than in the constructor or
            // initializeComponent, so getBusinessLogic returns null until the kernel has called
            // this.
            businessLogic = new TVProgramsBusinessLogic(tormeraInterfaces);
            return true;
        }

        public Task startUp()
        {
            // Nothing to start; returns an already-completed task so callers can await it.
            return Task.Delay(0);

        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
        }

        void ITormeraComponent.uninitializeComponent()
        {
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            // No thread-safe operations are offered; callers must handle a null result.
            return null;
        }

        #endregion

        public TVProgramsTormeraComponent()
        {
        }

        public TVProgramsBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
        
    }
}
