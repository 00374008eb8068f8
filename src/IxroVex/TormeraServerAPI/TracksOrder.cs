namespace IxroVex.TormeraServerAPI
{
	/// <summary>
	/// Order in which the server lists tracks (sent as text, see ArtistBrowserAPI.TracksOrderToString).
	/// </summary>
	public enum TracksOrder
	{
		Importance,
		Alphabetical,
		TrackNumber,
		Recentness
	}
}
