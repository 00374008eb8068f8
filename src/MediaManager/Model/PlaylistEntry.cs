namespace MediaManager.Model
{
	/// <summary>
	/// One entry of a user playlist, pointing at a media file.
	/// </summary>
	public class PlaylistEntry : EntityBase
	{
		public PlaylistEntry(UserPlaylist playlist, MediaFile file)
		{
			Playlist = playlist;
			File = file;
			Id = System.Guid.NewGuid().ToString("N");
			Name = file?.Name;
		}

		public UserPlaylist Playlist { get; private set; }
		public MediaFile File { get; private set; }
	}
}
