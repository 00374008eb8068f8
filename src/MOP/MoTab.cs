namespace MOP
{
	/// <summary>
	/// The three tabs of the media organizer: the logical music tab, movies and entertainment,
	/// and the plain file view.
	/// </summary>
	public enum MoTab
	{
		TabMusic,
		TabMoviesAndEntertainment,
		TabFiles
	}
}
