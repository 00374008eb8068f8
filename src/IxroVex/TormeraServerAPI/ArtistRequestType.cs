namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Why the artist browser asks the server for artists (the music organizer's own lookups or
	/// others).
	/// </summary>
	public enum ArtistRequestType
	{
		Others,
		MusicOrganizer,
		ArtistInfo
	}
}
