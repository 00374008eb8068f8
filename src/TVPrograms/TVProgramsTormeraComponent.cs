/*
 * Plugs the TV program screen into the component framework: initializeBussinessLogic creates the
 * business logic and registers it as an item display setter, and startUp then sends the home
 * request. The other interface members do nothing or return null, so the component only works
 * after initializeBussinessLogic has run before startUp.
 */
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using BelsaTra.RSControls;
using jData;
using IxroVex.Utils;
using jData.broadcast.tv;
using System.Threading.Tasks;
using IxroVex.TormeraServerAPI;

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
            // Registered as a display setter so the display and player logic can call
            // setItemDisplay and setItemPlay on it.
            businessLogic = new TVProgramsBusinessLogic(tormeraInterfaces);
            IxroVex.ItemDisplayAndPlayerBusinessLogic.Instance.registerItemDisplaySetter(businessLogic);
            return true;
        }

        public Task startUp()
        {
            // The TV guide's home page is asked for at start, like the radio's.
            if (businessLogic != null)
                businessLogic.doServerRequest(IxroVex.ServerRequestType.home);
            // No work is awaited; the request runs on the business logic's own worker, so an
            // already completed task is returned.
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
            return null;
        }

        #endregion

        public TVProgramsTormeraComponent()
        {
        }

        /// <summary>
        /// Returns null until initializeBussinessLogic has run.
        /// </summary>
        public TVProgramsBusinessLogic getBusinessLogic()
        {
            return businessLogic;
        }
        
    }
}
