namespace MOP
{
	/// <summary>
	/// Kinds of entries in the organizer's playlist list: user playlists, the last playlist
	/// (online and local) and the session playlists that each recording source fills.
	/// </summary>
	public enum PlaylistItemTypes
	{
		UserPL,
		LastPL,
		LocalLastPL,
		WishSessionPL,
		AutoripSessionPL,
		ConvertSessionPL,
		PodcastSessionPL,
		WebSessionPL,
		SearchSessionPL
	}
}
