/*
 * Hooks podcast support into the component lifecycle. Only the business-logic step does work: it
 * creates PodcastBusinessLogic and registers it with the shared display and player logic. Shutdown
 * uninitializes it.
 */
using System.Threading.Tasks;
using ManagedInterfaces;
using IxroVex;
using Podcast;

namespace Podcast
{
	public class PodcastTormeraComponent : ITormeraComponent
	{
		private PodcastBusinessLogic businessLogic;

		void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
		{
		}

		void ITormeraComponent.getInterfaces(InterfacesCollector collector)
		{
		}

		bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
		{
			businessLogic = new PodcastBusinessLogic(tormeraInterfaces);
			ItemDisplayAndPlayerBusinessLogic.Instance.setPodcastBusinessLogic(businessLogic);
			return true;
		}

		public Task startUp()
		{
            // Returns an already completed task, since startup has nothing to wait for.
            return Task.Delay(0);
		}

		void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
		{
		}

		void ITormeraComponent.uninitializeComponent()
		{
			// Covers the case where initializeBussinessLogic never ran and businessLogic is still
			// null.
			if (businessLogic != null)
			{
				businessLogic.unitializePodcasts();
			}
		}

		IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
		{
			return null;
		}

		public PodcastBusinessLogic getBusinessLogic()
		{
			return this.businessLogic;
		}	
	}
}
