using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using GlobalPlayer;
using IxroVex.MM;
using MediaManager.Model;
using SolneTor;

namespace MediaManager
{
	/// <summary>
	/// The organizer functions on the files of the media database: duplicates and the best of
	/// them, the reviewed flag, playing, tags from a recording, deleting, cutting and the
	/// recording sessions.
	/// </summary>
	public class MusicOrganizer : IMusicOrganizer
	{
		private readonly MediaDatabase.MediaDatabase database;

		public MusicOrganizer(MediaDatabase.MediaDatabase database)
		{
			this.database = database;
		}

		/// <summary>
		/// Remote access to the collection ("anywhere"); off unless switched on.
		/// </summary>
		public bool IsAnywhereEnabled { get; set; }

		/// <summary>
		/// Raised for a file the user wants to cut; the cutter view opens it.
		/// </summary>
		public event Action<MediaFile> CutRequested;

		public void CutTrack(MediaFile file)
		{
			if (file != null && File.Exists(file.Path))
				CutRequested?.Invoke(file);
		}

		/// <summary>
		/// The files of the collection with the artist and title (ignoring case) and of the kind
		/// asked for (video or audio).
		/// </summary>
		public List<MediaFile> GetDuplicates(string artist, string title, bool isVideo)
		{
			string a = (artist ?? string.Empty).Trim();
			string t = (title ?? string.Empty).Trim();
			return database.GetFiles().Where(f => !f.IsSearchResult && f.IsVideo == isVideo
				&& (string.Equals(f.ArtistToUse, a, StringComparison.OrdinalIgnoreCase) || string.Equals((f.Artist ?? string.Empty).Trim(), a, StringComparison.OrdinalIgnoreCase))
				&& string.Equals((f.Title ?? string.Empty).Trim(), t, StringComparison.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>
		/// The best of the duplicates: reviewed ones first, then existing files, then the best
		/// rated, the larger and the longer one. Null when there is none.
		/// </summary>
		public MediaFile GetBestDuplicate(string artist, string title, bool isVideo)
		{
			return GetDuplicates(artist, title, isVideo)
				.OrderByDescending(f => f.IsReviewed)
				.ThenByDescending(f => (f.FileInfo as IRealFileInfo)?.Exists ?? false)
				.ThenByDescending(f => f.Rating)
				.ThenByDescending(f => f.Size)
				.ThenByDescending(f => f.Duration)
				.FirstOrDefault();
		}

		public bool SetReviewed(MediaFile file, bool isReviewed)
		{
			if (file == null || database.GetFile(file.Id) == null)
				return false;
			file.IsReviewed = isReviewed;
			database.UpdateFile(file);
			return true;
		}

		/// <summary>
		/// Plays a file that exists on disk in the media player; false otherwise.
		/// </summary>
		public bool Play(MediaFile file)
		{
			string path = file?.Path;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;
			var player = MediaPlayerNET.Instance.RealMediaPlayer;
			if (player == null)
				return false;
			player.FilePath = path;
			player.Play();
			return true;
		}

		/// <summary>
		/// Takes the tags a recording found over for the file; empty tags leave the file's own.
		/// </summary>
		public void SaveTagsFromCapture(MediaFile mediaFile, TagsInformation tags)
		{
			if (mediaFile == null || tags == null)
				return;
			if (!string.IsNullOrEmpty(tags.Artist)) mediaFile.Artist = tags.Artist;
			if (!string.IsNullOrEmpty(tags.Title)) mediaFile.Title = tags.Title;
			if (!string.IsNullOrEmpty(tags.Album)) mediaFile.Album = tags.Album;
			if (!string.IsNullOrEmpty(tags.Genre)) mediaFile.Genre = tags.Genre;
			if (tags.TrackNumber > 0) mediaFile.TrackNumber = tags.TrackNumber;
			if (tags.Year > 0) mediaFile.Year = tags.Year;
			if (!string.IsNullOrEmpty(tags.PictureFilePath)) mediaFile.CoverPath = tags.PictureFilePath;
			database.UpdateFile(mediaFile);
		}

		/// <summary>
		/// Removes the files from the collection and deletes them from disk. With createBgJob the
		/// work runs in the background; silent only suppresses the log of each file.
		/// </summary>
		public void DeleteFiles(IEnumerable<FileBase> files, bool createBgJob = false, bool silent = false)
		{
			var list = (files ?? Enumerable.Empty<FileBase>()).Where(f => f != null).ToList();
			Action work = () =>
			{
				foreach (var file in list)
				{
					database.RemoveFile(file.Id);
					string path = file.Path;
					try
					{
						if (!string.IsNullOrEmpty(path) && File.Exists(path))
							File.Delete(path);
						if (!silent)
							Logger.Instance().WriteLog(LogLevels.Info, "MusicOrganizer: deleted " + (path ?? file.Name));
					}
					catch (Exception ex)
					{
						Logger.Instance().WriteLog(LogLevels.Error, "MusicOrganizer: could not delete " + path + ": " + ex.Message);
					}
				}
			};
			if (createBgJob)
				System.Threading.Tasks.Task.Run(work);
			else
				work();
		}

		public int StartTormeraSession(SourceType source, string sessionName)
		{
			return database.StartSession(string.IsNullOrEmpty(sessionName) ? source.ToString() : sessionName);
		}

		public void EndTormeraSession(int sessionId)
		{
			database.EndSession(sessionId);
		}
	}
}
