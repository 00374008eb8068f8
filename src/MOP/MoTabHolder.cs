using ManagedInterfaces;

namespace MOP
{
	/// <summary>
	/// Holds the running music organizer component so that other parts (dashboard, wishes) reach
	/// it without passing it around. The component sets itself here when it is initialised
	/// (MusicOrganizerManagedBase.initFeatures).
	/// </summary>
	public static class MoTabHolder
	{
		public static IMusicOrganizerManaged MusicOrganizerManaged { get; set; }
	}
}
