namespace IxroVex
{
	/// <summary>
	/// The kinds of browsing concept (what the user looks at: an artist, a track, a station ...).
	/// </summary>
	public enum ConceptTypes
	{
		OtherUncoupled,
		Artist,
		ArtistTrack,
		Compilation,
		Genre,
		RadioStation,
		SearchTerm
	}
}
