using MediaManager.ItemDisplay;
using MediaManager.ViewModel;
using SolneTor;

namespace MediaManager.TabMusic
{
	/// <summary>
	/// A track tile of the Music overview for a file of the own collection.
	/// </summary>
	public class OverviewTrackItem_MoTab : Music.OverviewTrackItem
	{
		public OverviewTrackItem_MoTab(MediaFileVm file) : base(file)
		{
			var f = file.Entity;
			Uid = f.TormeraId;
			Title = f.Title;
			Artist = f.ArtistToUse ?? f.Artist;
			TrackNr = f.TrackNumber > 0 ? f.TrackNumber.ToString() : string.Empty;
			Duration = f.Duration;
			IsVideo = f.IsVideo;
			CoverPath = f.CoverPath;
			PluginName = string.Empty;
			ItemType = Music.OverviewTypes.Track;
		}

		private ItemDisplayData displayItem;

		public override ItemDisplayData getDisplayItem()
		{
			return displayItem ?? (displayItem = new MediaFileItemDisplayData((MediaFileVm)Source));
		}
	}
}
