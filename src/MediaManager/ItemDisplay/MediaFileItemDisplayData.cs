using MediaManager.ViewModel;
using SolneTor;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Display data of a file of the media collection, for the item display and the player.
	/// The tags are copied from the file when the item is made.
	/// </summary>
	public class MediaFileItemDisplayData : ItemDisplayData
	{
		public MediaFileItemDisplayData(MediaFileVm mediaFileVm)
		{
			MediaFileVm = mediaFileVm;
			var file = mediaFileVm?.Entity;
			if (file != null)
			{
				Title = file.Title ?? string.Empty;
				Artist = file.Artist ?? string.Empty;
				Album = file.Album ?? string.Empty;
				Genre = file.Genre ?? string.Empty;
				Year = file.Year;
				TrackNumber = file.TrackNumber > 0 ? file.TrackNumber.ToString() : string.Empty;
				if (!string.IsNullOrEmpty(file.CoverPath))
					PrimaryPicturePath = file.CoverPath;
			}
		}

		public MediaFileVm MediaFileVm { get; private set; }
	}
}
