using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.MM;
using MediaManager.Model;
using SearchMusic;

namespace MediaManager
{
	/// <summary>
	/// The organizer's playlists: creating them and adding, inserting and removing entries; search
	/// results are first added to the collection as links.
	/// </summary>
	public class PlaylistsTabBusinessLogic : IPlaylistsTabBusinessLogic
	{
		private readonly MediaDatabase.MediaDatabase database;
		private readonly Func<IEnumerable<SearchResultData>, bool, MediaFile[]> addSearchResults;

		public PlaylistsTabBusinessLogic(MediaDatabase.MediaDatabase database, Func<IEnumerable<SearchResultData>, bool, MediaFile[]> addSearchResults)
		{
			this.database = database;
			this.addSearchResults = addSearchResults;
		}

		/// <summary>
		/// Text the playlists view filters its entries by; empty for none.
		/// </summary>
		public string MpFilter { get; private set; } = string.Empty;

		/// <summary>
		/// Creates a playlist (named "Playlist", "Playlist 2" ... when no name is given or the
		/// name is taken) and returns its uid.
		/// </summary>
		public string CreateNewPlaylist(string name = null)
		{
			string baseName = string.IsNullOrWhiteSpace(name) ? GUIUtils.GetStringResource("MoTab_NewPlaylistName", "Playlist") : name.Trim();
			var names = new HashSet<string>(database.GetPlaylists().Select(p => p.Name), StringComparer.CurrentCultureIgnoreCase);
			string unique = baseName;
			for (int i = 2; names.Contains(unique); i++)
				unique = baseName + " " + i;
			return database.CreatePlaylist(unique).Id;
		}

		public void AddToPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> files)
		{
			database.InsertIntoPlaylist(playlist, files, -1);
		}

		public void AddToPlaylist(string playlistUid, IEnumerable<SearchResultData> searchResults)
		{
			var playlist = database.GetPlaylist(playlistUid);
			if (playlist == null || searchResults == null)
				return;
			database.InsertIntoPlaylist(playlist, toFiles(searchResults), -1);
		}

		public void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> files, PlaylistEntry anchor, bool before)
		{
			database.InsertIntoPlaylist(playlist, files, insertIndex(playlist, anchor, before));
		}

		public void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<SearchResultData> searchResults, PlaylistEntry anchor, bool before)
		{
			if (searchResults == null)
				return;
			database.InsertIntoPlaylist(playlist, toFiles(searchResults), insertIndex(playlist, anchor, before));
		}

		public void SetMpFilter(string filterInfo)
		{
			MpFilter = filterInfo ?? string.Empty;
		}

		public void RemoveFromPlaylist(UserPlaylist userPlaylist, IEnumerable<PlaylistEntry> entries)
		{
			database.RemoveFromPlaylist(userPlaylist, entries);
		}

		private IEnumerable<MediaFile> toFiles(IEnumerable<SearchResultData> searchResults)
		{
			var list = searchResults.ToList();
			var files = new List<MediaFile>();
			// Audio and video results are added with their own interpretation, in their order.
			foreach (var result in list)
			{
				var added = addSearchResults(new[] { result }, !result.IsVideo);
				if (added != null)
					files.AddRange(added.Where(f => f != null));
			}
			return files;
		}

		/// <summary>
		/// Position before or after the anchor; at the end when the anchor is not in the playlist.
		/// </summary>
		private static int insertIndex(UserPlaylist playlist, PlaylistEntry anchor, bool before)
		{
			if (playlist == null || anchor == null)
				return -1;
			int index = playlist.Entries.FindIndex(e => e.Id == anchor.Id);
			if (index < 0)
				return -1;
			return before ? index : index + 1;
		}
	}
}
