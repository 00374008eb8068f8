namespace MOP
{
	/// <summary>
	/// The artist data provider of the media organizer. It asks the catalogue in its own server
	/// resource, so the similar artists it gets are computed against the own collection uploaded
	/// through UseOwnCollection.
	/// </summary>
	public class MoArtistDataProvider : NewArtistBrowser.ArtistsDataProvider
	{
		public const string MO_RESOURCE = "mo";

		public static MoArtistDataProvider Instance { get; } = new MoArtistDataProvider();

		private MoArtistDataProvider()
			: base(MO_RESOURCE)
		{
		}
	}
}
