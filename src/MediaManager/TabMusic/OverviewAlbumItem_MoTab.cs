using System.Linq;
using MediaManager.ItemDisplay;
using MediaManager.ViewModel;
using SolneTor;

namespace MediaManager.TabMusic
{
	/// <summary>
	/// An album tile of the Music overview for an album of the own collection; its cover is the
	/// cover of its first file that has one.
	/// </summary>
	public class OverviewAlbumItem_MoTab : Music.OverviewAlbumItem
	{
		public OverviewAlbumItem_MoTab(AlbumVm album) : base(album)
		{
			Uid = (album.Artist ?? string.Empty) + "/" + album.Name;
			Title = album.Name;
			Artist = album.Artist;
			Year = album.Files.Select(f => f.Year).FirstOrDefault(y => y > 0);
			CoverPath = album.Files.Select(f => f.CoverPath).FirstOrDefault(c => !string.IsNullOrEmpty(c));
			ItemType = Music.OverviewTypes.Album;
		}

		public override ItemDisplayData getDisplayItem()
		{
			var album = (AlbumVm)Source;
			var first = album.Files.FirstOrDefault();
			var data = first != null ? new MediaFileItemDisplayData(new MediaFileVm(first)) : new ItemDisplayData();
			data.Title = album.Name;
			return data;
		}
	}
}
