/*
 * Holds one settable IMediaManager statically and forwards each other property to the matching
 * member of it, so MoManager must be assigned before any of them is read.
 */
namespace IxroVex.MM
{
	/// <summary>
	/// Convenient voodoo class to get the instances without passing them around
	/// </summary>
	public static class MMHolder
	{
		/// <summary>
		/// Reading any forwarding property while this is null throws a NullReferenceException.
		/// </summary>
		public static IMediaManager MoManager { get; set; }
		public static IMusicOrganizer MusicOrganizer { get { return MoManager.MusicOrganizer; } }
		public static IDataProvider DataProvider { get { return MoManager.DataProvider; } }
		public static IDeviceManager DeviceManager { get { return MoManager.DeviceManager; } }
		public static IMusicTabBusinessLogic MusicTabBusinessLogic { get { return MoManager.MusicTabBusinessLogic; } }
		public static IMaeTabBusinessLogic MaeTabBusinessLogic { get { return MoManager.MaeTabBusinessLogic; } }
		public static IFileBrowserTabBusinessLogic FileBrowserTabBusinessLogic { get { return MoManager.FileBrowserTabBusinessLogic; } }
		public static IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic { get { return MoManager.PlaylistsTabBusinessLogic; } }
	}
}
