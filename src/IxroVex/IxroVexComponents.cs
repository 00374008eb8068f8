/*
 * Builds a fresh set of the components the program runs, one new instance of each, in the order
 * they appear in the list.
 */
using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// The program's components, in the order the kernel initialises and starts them.
	/// </summary>
	public static class IxroVexComponents
	{
		public static List<ITormeraComponent> CreateAll()
		{
			// Capture is the only component given arguments: its audio and video config and a
			// download routine. The others take none.
			return new List<ITormeraComponent>
			{
				new IxroVex.AutoRipContext.RadioTormeraComponent(),
				new SearchMusic.SearchTormeraComponent(),
				new GlobalPlayer.PlayerTormeraComponent(),
				new TVPrograms.TVProgramsTormeraComponent(),
				new Podcast.PodcastTormeraComponent(),
				new DVDRip.DVDRipTormeraComponent(),
				new Capture.CaptureTormeraComponent(ManagedConfig.CaptureAudioConfig.Instance, ManagedConfig.CaptureVideoConfig.Instance, Capture.CaptureSessionsDataDownloader.Download),
				new Dashboard.DashboardTormeraComponent(),
			};
		}
	}
}
