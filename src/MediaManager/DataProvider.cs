using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex.MM;
using MediaManager.Model;
using MediaManager.ViewModel;

namespace MediaManager
{
	/// <summary>
	/// Read-only view of the media database: the files, their view models and the artists,
	/// albums, genres and categories they form (files of enabled devices, search results left
	/// out of the groups). DataChanged follows the database's changes.
	/// </summary>
	public class DataProvider : IDataProvider
	{
		private readonly MediaDatabase.MediaDatabase database;
		private readonly Dictionary<string, MediaFileVm> vms = new Dictionary<string, MediaFileVm>();

		public DataProvider(MediaDatabase.MediaDatabase database)
		{
			this.database = database;
			database.Changed += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler DataChanged;

		public IEnumerable<MediaFile> MediaFiles
		{
			get { return database.GetFiles(); }
		}

		public IEnumerable<MediaFileVm> MediaFileVms
		{
			get { return MediaFiles.Select(getFileVm).ToList(); }
		}

		private IEnumerable<MediaFile> collectionFiles
		{
			get { return MediaFiles.Where(f => !f.IsSearchResult && (f.Device == null || f.Device.IsEnabled)); }
		}

		public IEnumerable<GenreVm> Genres
		{
			get
			{
				return collectionFiles.Where(f => f.IsMusic && !string.IsNullOrWhiteSpace(f.Genre))
					.GroupBy(f => f.Genre.Trim(), StringComparer.OrdinalIgnoreCase)
					.OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
					.Select(g => new GenreVm(g.Key, g)).ToList();
			}
		}

		public IEnumerable<ArtistVm> Artists
		{
			get
			{
				return collectionFiles.Where(f => f.IsMusic && f.ArtistToUse != null)
					.GroupBy(f => f.ArtistToUse, StringComparer.OrdinalIgnoreCase)
					.OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
					.Select(g => new ArtistVm(g.Key, g)).ToList();
			}
		}

		public IEnumerable<AlbumVm> Albums
		{
			get
			{
				return collectionFiles.Where(f => f.IsMusic && !string.IsNullOrWhiteSpace(f.Album))
					.GroupBy(f => new { Artist = (f.ArtistToUse ?? string.Empty).ToLowerInvariant(), Album = f.Album.Trim().ToLowerInvariant() })
					.Select(g => new AlbumVm(g.First().Album.Trim(), g.First().ArtistToUse, g))
					.OrderBy(a => a.Artist ?? string.Empty, StringComparer.CurrentCultureIgnoreCase).ThenBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase)
					.ToList();
			}
		}

		public MediaFile GetFile(string tormeraId)
		{
			return database.GetFileByTormeraId(tormeraId);
		}

		/// <summary>
		/// Files whose artist, title, album, genre or file name contains the filter (ignoring
		/// case); an empty filter gives every file.
		/// </summary>
		public IEnumerable<MediaFile> GetFiles(string filter)
		{
			if (string.IsNullOrWhiteSpace(filter))
				return MediaFiles;
			string f = filter.Trim();
			return MediaFiles.Where(m => contains(m.Artist, f) || contains(m.AlbumArtist, f) || contains(m.Title, f) || contains(m.Album, f) || contains(m.Genre, f) || contains(m.FileName, f)).ToList();
		}

		/// <summary>
		/// Files of the artist with the title, both compared without case and surrounding spaces.
		/// </summary>
		public IEnumerable<MediaFile> GetFiles(string artist, string pureTitle)
		{
			string a = (artist ?? string.Empty).Trim();
			string t = (pureTitle ?? string.Empty).Trim();
			return MediaFiles.Where(m => (equals(m.ArtistToUse, a) || equals(m.Artist, a)) && equals(m.Title, t)).ToList();
		}

		public IEnumerable<MediaFile> GetSessionFiles(int sessionId)
		{
			return database.GetSessionFiles(sessionId);
		}

		/// <summary>
		/// Categories of the movies and entertainment files (their genre, "Other" without one)
		/// whose name contains the filter.
		/// </summary>
		public IEnumerable<CategoryVm> GetCategories(string filter)
		{
			string other = BelsaTra.Utils.GUIUtils.GetStringResource("MoTab_Category_Other", "Other");
			return collectionFiles.Where(f => f.IsMae)
				.GroupBy(f => string.IsNullOrWhiteSpace(f.Genre) ? other : f.Genre.Trim(), StringComparer.OrdinalIgnoreCase)
				.Where(g => string.IsNullOrWhiteSpace(filter) || contains(g.Key, filter.Trim()))
				.OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
				.Select(g => new CategoryVm(g.Key, g)).ToList();
		}

		/// <summary>
		/// The genre most files of the artist have; null when none has a genre.
		/// </summary>
		public string GetMostUsedGenre(string artist)
		{
			return collectionFiles.Where(f => equals(f.ArtistToUse, (artist ?? string.Empty).Trim()) && !string.IsNullOrWhiteSpace(f.Genre))
				.GroupBy(f => f.Genre.Trim(), StringComparer.OrdinalIgnoreCase)
				.OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
		}

		public EntityVm GetVm(EntityBase entity)
		{
			var file = entity as MediaFile;
			if (file != null)
				return getFileVm(file);
			return entity == null ? null : new EntityVm(entity, null);
		}

		private MediaFileVm getFileVm(MediaFile file)
		{
			lock (vms)
			{
				MediaFileVm vm;
				if (!vms.TryGetValue(file.Id ?? string.Empty, out vm) || !ReferenceEquals(vm.Entity, file))
					vms[file.Id ?? string.Empty] = vm = new MediaFileVm(file);
				return vm;
			}
		}

		private static bool contains(string text, string part)
		{
			return !string.IsNullOrEmpty(text) && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static bool equals(string a, string b)
		{
			return a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
