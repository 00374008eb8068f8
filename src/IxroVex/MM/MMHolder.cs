namespace IxroVex.MM
{
	/// <summary>
	/// Convenient voodoo class to get the instances without passing them around
	/// </summary>
	public static class MMHolder
	{
		public static MediaManager.IMediaManager MoManager { get; set; }
		public static MediaManager.IMusicOrganizer MusicOrganizer { get { return MoManager.MusicOrganizer; } }
		public static MediaManager.IDataProvider DataProvider { get { return MoManager.DataProvider; } }
		public static MediaManager.IDeviceManager DeviceManager { get { return MoManager.DeviceManager; } }
		public static MediaManager.IMusicTabBusinessLogic MusicTabBusinessLogic { get { return MoManager.MusicTabBusinessLogic; } }
		public static MediaManager.IMaeTabBusinessLogic MaeTabBusinessLogic { get { return MoManager.MaeTabBusinessLogic; } }
		public static MediaManager.IFileBrowserTabBusinessLogic FileBrowserTabBusinessLogic { get { return MoManager.FileBrowserTabBusinessLogic; } }
		public static MediaManager.IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic { get { return MoManager.PlaylistsTabBusinessLogic; } }
	}
}
