using System.Linq;
using MediaManager.ViewModel;
using SolneTor;

namespace MediaManager.TabMusic
{
	/// <summary>
	/// An artist tile of the Music overview for an artist of the own collection.
	/// </summary>
	public class OverviewArtistItem_MoTab : Music.OverviewArtistItem
	{
		public OverviewArtistItem_MoTab(ArtistVm artist) : base(artist)
		{
			Uid = artist.Name;
			Name = artist.Name;
			CoverPath = artist.Files.Select(f => f.CoverPath).FirstOrDefault(c => !string.IsNullOrEmpty(c));
			ItemType = Music.OverviewTypes.Artist;
		}

		public override ItemDisplayData getDisplayItem()
		{
			return new ItemDisplayData { Artist = Name };
		}
	}
}
