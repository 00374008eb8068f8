/*
 * Lists the kinds of proposal an artist browser can offer, including no matches.
 */
namespace BelsaTra.ArtistBrowser
{
	public enum ProposalType
	{
		Artist,
		Track,
		Compilation,
		ArtistTrack,
		RadioStation,
		Genre,
		NoMatchesFound,
		Special
	}
}
