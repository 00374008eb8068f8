using System.Collections.Generic;
using System.Linq;
using IxroVex.MM;
using MediaManager.Model;
using MediaManager.TabMusic;
using SearchMusic;

namespace MediaManager
{
	/// <summary>
	/// The media manager the program works with (MMHolder.MoManager): the parts of the media
	/// organizer on top of the media database.
	/// </summary>
	public class MediaManagerImplementation : IMediaManager
	{
		public MediaManagerImplementation(MediaDatabase.MediaDatabase database, bool watchRemovableDrives = true)
		{
			Database = database;
			DataProvider = new DataProvider(database);
			DeviceManager = new DeviceManager(database);
			MusicOrganizer = new MusicOrganizer(database);
			MusicTabBusinessLogic = new MusicTabBusinessLogic(DataProvider);
			MaeTabBusinessLogic = new MaeTabBusinessLogic();
			FileBrowserTabBusinessLogic = new FileBrowserTabBusinessLogic();
			PlaylistsTabBusinessLogic = new PlaylistsTabBusinessLogic(database, AddSearchResults);
			UsbMediaDetector = new MediaDetector(database, watchRemovableDrives ? 5000 : 0);
		}

		public MediaDatabase.MediaDatabase Database { get; private set; }

		public IDataProvider DataProvider { get; private set; }
		public IMusicTabBusinessLogic MusicTabBusinessLogic { get; private set; }
		public IMaeTabBusinessLogic MaeTabBusinessLogic { get; private set; }
		public IFileBrowserTabBusinessLogic FileBrowserTabBusinessLogic { get; private set; }
		public IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic { get; private set; }
		public IMusicOrganizer MusicOrganizer { get; private set; }
		public IDeviceManager DeviceManager { get; private set; }
		public IMediaDetector UsbMediaDetector { get; private set; }

		/// <summary>
		/// Adds the search results to the collection as links (search results of the search
		/// results device), one media file each in the same order; interpretAsAudio files them
		/// as audio even when the result is a video. A result already added (same page) gives
		/// the file added before.
		/// </summary>
		public MediaFile[] AddSearchResults(IEnumerable<SearchResultData> searchResults, bool interpretAsAudio)
		{
			var files = new List<MediaFile>();
			foreach (SearchResultData result in searchResults ?? Enumerable.Empty<SearchResultData>())
			{
				if (result == null)
				{
					files.Add(null);
					continue;
				}
				bool isVideo = result.IsVideo && !interpretAsAudio;
				var existing = string.IsNullOrEmpty(result.UrlOfSourcePage) ? null
					: Database.GetFiles().FirstOrDefault(f => f.IsSearchResult && f.SourceUrl == result.UrlOfSourcePage && f.IsVideo == isVideo);
				if (existing != null)
				{
					files.Add(existing);
					continue;
				}
				files.Add(Database.AddFile(new MediaFile
				{
					Artist = result.Artist,
					Title = result.Title,
					Album = result.Album,
					Genre = result.Genre,
					Year = result.Year,
					Duration = System.TimeSpan.FromSeconds(result.DurationInSeconds),
					IsVideo = isVideo,
					IsSearchResult = true,
					SourceUrl = result.UrlOfSourcePage,
					CoverPath = result.CoverURL,
					Rating = (int)System.Math.Round(result.Rating * 5),
					Device = DeviceManager.SearchResultsDevice,
				}));
			}
			return files.ToArray();
		}
	}
}
