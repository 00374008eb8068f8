/*
 * Implements the organizer's side of the program's interface on top of MediaManagerImplementation
 * and its database, data provider and device manager. Start must run before other code uses the
 * object: it initialises the base features, publishes this object through MoTabHolder and starts
 * operations only when a login service exists; Stop undoes these steps. Tag editing is tracked in
 * two structures under one lock: the set of files with unsaved tags, and a snapshot of each file's
 * tags taken at its first edit, which SaveTags discards and UndoTags restores. Queries from the
 * server and the UI are answered from the data provider, with search results filtered out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.MM;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.TabMusic;
using MOP;

namespace MediaManager
{
	/// <summary>
	/// The music organizer component as the rest of the program sees it (IMusicOrganizerManaged,
	/// MoTabHolder.MusicOrganizerManaged), on top of the media manager: it answers the server's
	/// local-tracks queries from the collection, follows the wishlist (local availability of
	/// wished tracks), uploads the own collection's artists when an account signs in, and does
	/// the organizer's file and tag functions.
	/// </summary>
	public class MusicOrganizerManaged : MusicOrganizerManagedBase
	{
		private readonly MediaManagerImplementation mediaManager;
		/// <summary>
		/// Files marked by an edit action and not yet saved or undone; this set is also the lock
		/// object that guards tagsBeforeEdit.
		/// </summary>
		private readonly HashSet<MediaFile> filesWithUnsavedTags = new HashSet<MediaFile>();
		/// <summary>
		/// Holds each file's tags as they were at its first edit since the last save or undo; later
		/// edits do not replace the entry, so undo returns to that first state.
		/// </summary>
		private readonly Dictionary<MediaFile, TagSnapshot> tagsBeforeEdit = new Dictionary<MediaFile, TagSnapshot>();

		/// <summary>
		/// Captures only the fields that UndoTags restores; cover, path and other properties are
		/// not kept.
		/// </summary>
		private class TagSnapshot
		{
			public string Artist, Title, Album, Genre;
			public int Year, TrackNumber;
		}

		public MusicOrganizerManaged(MediaManagerImplementation mediaManager)
		{
			this.mediaManager = mediaManager;
			// Points the base class's account-change callback at onAccountChanged.
			actionOnAccountChanged = onAccountChanged;
			// ViewOptions is the shared singleton, while each organizer object gets its own
			// Filters.
			UIState = new MoUIStateViewModel { Filters = new MoFiltersViewModel(), ViewOptions = MoViewOptionsViewModel.Instance };
		}

		/// <summary>
		/// Tab, device and view state of the organizer's window.
		/// </summary>
		public MoUIStateViewModel UIState { get; private set; }

		public MediaManagerImplementation MediaManager { get { return mediaManager; } }
		private MediaDatabase.MediaDatabase database { get { return mediaManager.Database; } }

		public ETabButtonsSelection CurrentTab { get; private set; }
		public bool IsAnyWishlistFulfilling { get; private set; }
		public bool IsCurrentWishlistFulfilling { get; private set; }

		public event Action SkinLoaded;

		/// <summary>
		/// Joins the program: registers for the server's local-tracks queries and the wishlist
		/// changes, becomes MoTabHolder.MusicOrganizerManaged and follows account changes.
		/// </summary>
		public void Start(ITormeraInterfaces tormeraInterfaces)
		{
			initFeatures(tormeraInterfaces);
			MoTabHolder.MusicOrganizerManaged = this;
			// Without a sign-in service there are no account changes to follow.
			operationsStarted = tormeraInterfaces.getTormeraLogin() != null;
			if (operationsStarted)
				startOperations();
		}

		/// <summary>
		/// Records whether startOperations ran, so Stop calls stopOperations only in that case.
		/// </summary>
		private bool operationsStarted;

		public void Stop()
		{
			if (operationsStarted)
				stopOperations();
			operationsStarted = false;
			CurrentWishlistChangesNotifier.Instance.removeWishlistChangesListener(this);
			// Clears the global holder only if it still points at this object, so stopping an
			// older organizer does not unpublish a newer one.
			if (MoTabHolder.MusicOrganizerManaged == this)
				MoTabHolder.MusicOrganizerManaged = null;
		}

		/// <summary>
		/// After a sign-in the server is told the own collection's artists and genres.
		/// </summary>
		private void onAccountChanged(ITormeraLoginAccount account, bool changed)
		{
			// With no account there is nothing to upload.
			if (account == null)
				return;
			// The upload runs asynchronously and is not awaited; the continuation only logs a
			// failure, so the caller never sees the error.
			mediaManager.DataProvider.UploadOwnCollectionAsync().ContinueWith(t =>
			{
				if (t.IsFaulted)
					Logger.Instance().WriteLog(LogLevels.Error, "MusicOrganizerManaged: own collection upload failed: " + t.Exception?.GetBaseException().Message);
			});
		}

		#region local tracks
		protected override DateTime getTimeInfoForLocalTrackItems()
		{
			// Reports the current local time, not UTC.
			return DateTime.Now;
		}

		protected override void getLocalTrackItemsForArtistAndTracks(string artist, string title, List<LocalTrackForUpload> items)
		{
			// Audio matches are added first, then video matches, for the same artist and title.
			foreach (bool isVideo in new[] { false, true })
			{
				foreach (MediaFile file in mediaManager.MusicOrganizer.GetDuplicates(artist, title, isVideo))
				{
					// Duration becomes whole milliseconds; the cast truncates, so 3.7 ms becomes
					// 3.
					items.Add(new LocalTrackForUpload
					{
						Artist = file.Artist,
						Title = file.Title,
						Album = file.Album,
						FilePath = file.Path,
						Duration = (int)file.Duration.TotalMilliseconds,
						IsVideo = file.IsVideo,
					});
				}
			}
		}

		protected override string getDeviceIdForLocalTrackItems()
		{
			// Example: machine UUID u and primary device id d give "u/d"; with no primary device
			// the PC device id is used.
			return TormeraInfo.Instance.GetUUID() + "/" + (mediaManager.DeviceManager.PrimaryDevice?.Id ?? Device.PC_DEVICE_ID);
		}
		#endregion

		#region tabs, devices, drag and drop
		public override bool hasUnsavedTags()
		{
			lock (filesWithUnsavedTags) { return filesWithUnsavedTags.Count > 0; }
		}

		/// <summary>
		/// The movies button shows the movies and entertainment tab, the media files button the
		/// file view; every other (music) button the music tab.
		/// </summary>
		public override void setTab(ETabButtonsSelection tab)
		{
			CurrentTab = tab;
			// BUTTON_MOVIES selects TabMoviesAndEntertainment, BUTTON_MEDIA_FILES selects TabFiles
			// and every other button TabMusic; the filters and the UI state get the same tab, so
			// the two stay in step.
			MoTab moTab = tab == ETabButtonsSelection.BUTTON_MOVIES ? MoTab.TabMoviesAndEntertainment
				: tab == ETabButtonsSelection.BUTTON_MEDIA_FILES ? MoTab.TabFiles : MoTab.TabMusic;
			UIState.Filters.CurrentTab = moTab;
			UIState.MoTab = moTab;
		}

		public override void onActiveTabStateChanged(ETabButtonsSelection tabSelection)
		{
			setTab(tabSelection);
		}

		private bool isOnPrimaryDevice(string path)
		{
			var primary = mediaManager.DeviceManager.PrimaryDevice;
			// The PC never counts as a second device, and an empty path or root never matches.
			if (primary == null || primary.IsPc || string.IsNullOrEmpty(primary.RootPath) || string.IsNullOrEmpty(path))
				return false;
			// Both paths are made absolute before the case-insensitive prefix test, so relative
			// paths resolve against the current directory; a root of E:\ matches every file on
			// that drive.
			return Path.GetFullPath(path).StartsWith(Path.GetFullPath(primary.RootPath), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Local files, files of the active second device, or both.
		/// </summary>
		public override ETypeOfMODraggedFiles_SecondDeviceActivated GetTypeOfDraggedFiles_SecondDeviceActivated(string[] dragFilePaths)
		{
			if (dragFilePaths == null || dragFilePaths.Length == 0)
				return ETypeOfMODraggedFiles_SecondDeviceActivated.None;
			// Example: three paths with one on the device give Mixed, none give LocalFiles, and
			// all three give SecondDeviceFiles.
			int onDevice = dragFilePaths.Count(isOnPrimaryDevice);
			if (onDevice == 0)
				return ETypeOfMODraggedFiles_SecondDeviceActivated.LocalFiles;
			if (onDevice == dragFilePaths.Length)
				return ETypeOfMODraggedFiles_SecondDeviceActivated.SecondDeviceFiles;
			return ETypeOfMODraggedFiles_SecondDeviceActivated.Mixed;
		}

		/// <summary>
		/// Copies the dropped files to the second device (or from it to the PC's music folder)
		/// and adds the copies to the collection.
		/// </summary>
		public override void Drop_SecondDeviceActivated(string[] dragFilePaths, bool copyToSecondDevice)
		{
			// copyToSecondDevice picks the target, either the primary device or the PC device.
			var device = copyToSecondDevice ? mediaManager.DeviceManager.PrimaryDevice : mediaManager.DeviceManager.PcDevice;
			if (device == null || string.IsNullOrEmpty(device.RootPath) || dragFilePaths == null)
				return;
			// Sources that no longer exist are skipped without a message; each copy is tried on
			// its own, so one failure is logged and the rest still run.
			foreach (string source in dragFilePaths.Where(File.Exists))
			{
				try
				{
					string target = Path.Combine(device.RootPath, Path.GetFileName(source));
					// An existing target file is kept rather than overwritten, but its folder is
					// still added to the collection.
					if (!File.Exists(target))
						File.Copy(source, target);
					database.AddFolder(Path.GetDirectoryName(target), false);
				}
				catch (Exception ex)
				{
					Logger.Instance().WriteLog(LogLevels.Error, "MusicOrganizerManaged.Drop_SecondDeviceActivated: " + ex.Message);
				}
			}
		}

		public override bool SecondDeviceIsEjected()
		{
			var primary = mediaManager.DeviceManager.PrimaryDevice;
			// Counts as ejected also when there is no second device at all or when the primary
			// device is the PC.
			return primary == null || primary.IsPc || primary.IsEjected;
		}

		/// <summary>
		/// Dropped files and folders go into the collection.
		/// </summary>
		public override void DropToMOTab(ETabButtonsSelection tab, string[] dragFilePaths)
		{
			// A null array drops nothing. A folder is added whole; a single file only when its
			// extension is in the audio or video list.
			foreach (string path in dragFilePaths ?? new string[0])
			{
				if (Directory.Exists(path))
					database.AddFolder(path, true);
				else if (File.Exists(path))
				{
					string ext = Path.GetExtension(path).ToLowerInvariant();
					if (MediaDatabase.MediaDatabase.AudioExtensions.Contains(ext) || MediaDatabase.MediaDatabase.VideoExtensions.Contains(ext))
						database.AddFile(fileFromPath(path));
				}
			}
		}

		private static MediaFile fileFromPath(string path)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			// Example: "Band - Song" gives artist "Band" and title "Song", and "A - B - C" gives
			// artist "A" and title "B - C"; a name without " - ", or one that starts with it,
			// keeps the whole name as title with no artist.
			int sep = name.IndexOf(" - ", StringComparison.Ordinal);
			return new MediaFile
			{
				Artist = sep > 0 ? name.Substring(0, sep).Trim() : null,
				Title = sep > 0 ? name.Substring(sep + 3).Trim() : name,
				IsVideo = MediaDatabase.MediaDatabase.VideoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()),
				FileInfo = new RealFileInfo(path),
				Size = new FileInfo(path).Length,
			};
		}

		public override void LoadSkin()
		{
			SkinLoaded?.Invoke();
		}

		/// <summary>
		/// The cast means a device manager of any other type ignores the request without an error.
		/// </summary>
		public override void setActiveDevice(char drive)
		{
			(mediaManager.DeviceManager as DeviceManager)?.SetPrimaryDevice(drive);
		}

		/// <summary>
		/// Adds the media files of the folder to the collection; false when the folder does not
		/// exist.
		/// </summary>
		public override bool scanMusicCollection(string installerMusicCollectionFolder)
		{
			if (string.IsNullOrEmpty(installerMusicCollectionFolder) || !Directory.Exists(installerMusicCollectionFolder))
				return false;
			database.AddFolder(installerMusicCollectionFolder, true);
			return true;
		}
		#endregion

		#region tags
		private IEnumerable<MediaFile> filesOfLocation(MoFunctionsLocation location)
		{
			// Tag functions never act on search results; the music tab gets IsMusic files, the
			// movies tab IsMae files, and every other location all files.
			var files = mediaManager.DataProvider.MediaFiles.Where(f => !f.IsSearchResult);
			switch (location)
			{
				case MoFunctionsLocation.MusicTab: return files.Where(f => f.IsMusic);
				case MoFunctionsLocation.MoviesTab: return files.Where(f => f.IsMae);
				default: return files;
			}
		}

		public override TagsMenuActionsState getTagsMenuActionsState(MoFunctionsLocation location)
		{
			var state = new TagsMenuActionsState();
			// Five actions depend only on whether this location has files; save and undo depend on
			// unsaved tags anywhere, not only in this location.
			bool hasFiles = filesOfLocation(location).Any();
			state.setEnabled(TagsMenuActions.EditTags, hasFiles);
			state.setEnabled(TagsMenuActions.AutoTagging, hasFiles);
			state.setEnabled(TagsMenuActions.ManualTagsSearch, hasFiles);
			state.setEnabled(TagsMenuActions.RemoveTags, hasFiles);
			state.setEnabled(TagsMenuActions.RenameFiles, hasFiles);
			state.setEnabled(TagsMenuActions.SaveTags, hasUnsavedTags());
			state.setEnabled(TagsMenuActions.UndoTags, hasUnsavedTags());
			return state;
		}

		/// <summary>
		/// Recurses into enumerables, so nested lists are flattened; anything else, including null,
		/// gives no files, and a string parameter is enumerated as characters and yields nothing.
		/// </summary>
		private static IEnumerable<MediaFile> filesOfParameter(object parameter)
		{
			if (parameter is MediaFile)
				return new[] { (MediaFile)parameter };
			if (parameter is MediaManager.ViewModel.MediaFileVm)
				return new[] { ((MediaManager.ViewModel.MediaFileVm)parameter).Entity };
			if (parameter is System.Collections.IEnumerable)
				return ((System.Collections.IEnumerable)parameter).Cast<object>().SelectMany(filesOfParameter).ToList();
			return Enumerable.Empty<MediaFile>();
		}

		/// <summary>
		/// The parameter names the files (a file, its view model or a list of them). Editing marks
		/// them as having unsaved tags; save keeps the changes, undo restores the tags from before
		/// the edit, remove clears the tags, rename names the files "Artist - Title".
		/// </summary>
		public override void onTagsMenuAction(TagsMenuActions action, object parameter = null)
		{
			// Null entries are dropped once here, so no branch has to check for them.
			var files = filesOfParameter(parameter).Where(f => f != null).ToList();
			switch (action)
			{
				case TagsMenuActions.EditTags:
				case TagsMenuActions.AutoTagging:
				case TagsMenuActions.ManualTagsSearch:
					lock (filesWithUnsavedTags)
					{
						foreach (var f in files)
						{
							// Only the first edit records a snapshot; repeated edits keep the
							// original tags for undo.
							if (!tagsBeforeEdit.ContainsKey(f))
								tagsBeforeEdit[f] = new TagSnapshot { Artist = f.Artist, Title = f.Title, Album = f.Album, Genre = f.Genre, Year = f.Year, TrackNumber = f.TrackNumber };
							filesWithUnsavedTags.Add(f);
						}
					}
					break;
				case TagsMenuActions.SaveTags:
					lock (filesWithUnsavedTags)
					{
						// When no files are given, every file with unsaved tags is saved; a given
						// file that was never marked is still written to the database.
						var toSave = files.Count > 0 ? files : filesWithUnsavedTags.ToList();
						foreach (var f in toSave)
						{
							filesWithUnsavedTags.Remove(f);
							tagsBeforeEdit.Remove(f);
							database.UpdateFile(f);
						}
					}
					break;
				case TagsMenuActions.UndoTags:
					lock (filesWithUnsavedTags)
					{
						var toUndo = files.Count > 0 ? files : filesWithUnsavedTags.ToList();
						foreach (var f in toUndo)
						{
							TagSnapshot old;
							// A file without a snapshot is only unmarked and written back with its
							// current tags.
							if (tagsBeforeEdit.TryGetValue(f, out old))
							{
								f.Artist = old.Artist; f.Title = old.Title; f.Album = old.Album; f.Genre = old.Genre; f.Year = old.Year; f.TrackNumber = old.TrackNumber;
								tagsBeforeEdit.Remove(f);
							}
							filesWithUnsavedTags.Remove(f);
							database.UpdateFile(f);
						}
					}
					break;
				case TagsMenuActions.RemoveTags:
					foreach (var f in files)
					{
						// Artist and title are kept, so the file can still be identified and
						// renamed.
						f.Album = null; f.Genre = null; f.Year = 0; f.TrackNumber = 0;
						database.UpdateFile(f);
					}
					break;
				case TagsMenuActions.RenameFiles:
					foreach (var f in files)
						renameToTags(f);
					break;
			}
		}

		private void renameToTags(MediaFile file)
		{
			string path = file.Path;
			// Nothing is renamed without an existing file and a non-blank title.
			if (string.IsNullOrEmpty(path) || !File.Exists(path) || string.IsNullOrWhiteSpace(file.Title))
				return;
			string name = string.IsNullOrWhiteSpace(file.Artist) ? file.Title : file.Artist + " - " + file.Title;
			// Invalid file-name characters become underscores; for example, artist "A/B" and title
			// "C?" give "A_B - C_".
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			string target = Path.Combine(Path.GetDirectoryName(path), name.Trim() + Path.GetExtension(path));
			// Skips the rename when the name already matches, ignoring case, or when another file
			// already has the target name, so nothing is overwritten.
			if (string.Equals(target, path, StringComparison.OrdinalIgnoreCase) || File.Exists(target))
				return;
			try
			{
				File.Move(path, target);
				// The entity is pointed at the new path only after the move succeeds; if Move
				// throws, neither the file nor the database entry changes.
				file.FileInfo = new RealFileInfo(target);
				database.UpdateFile(file);
			}
			catch (Exception ex)
			{
				Logger.Instance().WriteLog(LogLevels.Error, "MusicOrganizerManaged.renameToTags: " + ex.Message);
			}
		}

		/// <summary>
		/// Tags of a movie or episode found by the autotagger for the file with the uid (its
		/// Tormera id or database id).
		/// </summary>
		public override bool setMovieTags(string uid, TagsViewModel tags)
		{
			if (tags == null || string.IsNullOrEmpty(uid))
				return false;
			// The uid is tried first as a Tormera id, then as a database id.
			var file = database.GetFileByTormeraId(uid) ?? database.GetFile(uid);
			if (file == null)
				return false;
			// Empty tag values leave the file's current values unchanged; a year that does not
			// parse as a number is ignored.
			if (!string.IsNullOrEmpty(tags.Title)) file.Title = tags.Title;
			if (!string.IsNullOrEmpty(tags.Artist)) file.Artist = tags.Artist;
			if (!string.IsNullOrEmpty(tags.Album)) file.Album = tags.Album;
			if (!string.IsNullOrEmpty(tags.Genre)) file.Genre = tags.Genre;
			int year;
			if (int.TryParse(tags.Year, out year)) file.Year = year;
			if (!string.IsNullOrEmpty(tags.CoverUrl)) file.CoverPath = tags.CoverUrl;
			// The file is always flagged as video and as a movies and entertainment entry,
			// whatever it was before.
			file.IsMae = true;
			file.IsVideo = true;
			database.UpdateFile(file);
			return true;
		}
		#endregion

		#region collection queries
		public override IEnumerable<string> getMusicCollectionGenresList()
		{
			return mediaManager.DataProvider.Genres.Select(g => g.Name).ToList();
		}

		public override bool isArtistInMusicCollection(string artist)
		{
			// Compares the trimmed name without regard to case; a blank artist is never in the
			// collection.
			return !string.IsNullOrWhiteSpace(artist) && mediaManager.DataProvider.Artists.Any(a => string.Equals(a.Name, artist.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		public override void selectArtistAlbumOrTrackInMusicCollection(string artist, string album, string track)
		{
			var tab = mediaManager.MusicTabBusinessLogic as MusicTabBusinessLogic;
			if (tab == null)
				return;
			// A track found by artist and title is browsed to directly; otherwise, or when no
			// track is given, the artist is shown.
			if (!string.IsNullOrWhiteSpace(track))
			{
				var file = mediaManager.DataProvider.GetFiles(artist, track).FirstOrDefault();
				if (file != null)
				{
					tab.BrowseToTrack(mediaManager.DataProvider.GetVm(file) as MediaManager.ViewModel.MediaFileVm);
					return;
				}
			}
			tab.BrowseToArtist(artist);
		}

		public override List<string> getMusicArtists()
		{
			return mediaManager.DataProvider.Artists.Select(a => a.Name).ToList();
		}

		public override List<MoArtistInfo> getMusicArtistsInfo(string filter)
		{
			return mediaManager.DataProvider.Artists
				.Where(a => string.IsNullOrWhiteSpace(filter) || a.Name.IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(a => new MoArtistInfo(a.Name, a.Count)).ToList();
		}

		public override List<MaeCategoryInfo> getMaeCategoriesInfo(string filter)
		{
			return mediaManager.DataProvider.GetCategories(filter).Select(c => new MaeCategoryInfo(c.Name, true)).ToList();
		}

		public override List<MoFileInfo> getTracks(string filter, bool musicTracks)
		{
			// musicTracks set to true picks the music files, false picks the rest.
			return mediaManager.DataProvider.GetFiles(filter).Where(f => !f.IsSearchResult && f.IsMusic == musicTracks).Select(toMoFileInfo).ToList();
		}

		public override void markTracksAvailableInMO(IEnumerable<IArtistTrackInMO> tracks)
		{
			foreach (var track in tracks ?? Enumerable.Empty<IArtistTrackInMO>())
				track.IsAvailableInMO = mediaManager.DataProvider.GetFiles(track.Artist, track.Title).Any(f => !f.IsSearchResult);
		}

		public override MoFileInfo getBestDuplicate(string artist, string title, bool isVideo)
		{
			var file = mediaManager.MusicOrganizer.GetBestDuplicate(artist, title, isVideo);
			return file == null ? null : toMoFileInfo(file);
		}

		public override bool setReviewedFlag(string path, bool value)
		{
			var file = database.GetFileByPath(path);
			return file != null && mediaManager.MusicOrganizer.SetReviewed(file, value);
		}

		public override bool cutTrack(string path)
		{
			var file = database.GetFileByPath(path);
			// Cutting needs both a database entry and an existing file on disk.
			if (file == null || !File.Exists(path))
				return false;
			mediaManager.MusicOrganizer.CutTrack(file);
			return true;
		}

		/// <summary>
		/// The other files of the collection with the same artist and title as the given file.
		/// </summary>
		public override void getDuplicateFilesInfo(DuplicateFilesPathsInfo filePaths)
		{
			if (filePaths == null)
				return;
			var file = database.GetFileByPath(filePaths.FilePath);
			if (file == null)
				return;
			foreach (var duplicate in mediaManager.MusicOrganizer.GetDuplicates(file.ArtistToUse, file.Title, file.IsVideo))
			{
				// Leaves out the file itself (compared by reference), entries without a path and
				// paths already listed, so a second call adds nothing new.
				if (!ReferenceEquals(duplicate, file) && !string.IsNullOrEmpty(duplicate.Path) && !filePaths.DuplicatePaths.Contains(duplicate.Path))
					filePaths.DuplicatePaths.Add(duplicate.Path);
			}
		}

		private static MoFileInfo toMoFileInfo(MediaFile file)
		{
			// CutEnabled reflects whether the file exists on disk at the moment of conversion.
			return new MoFileInfo
			{
				Path = file.Path,
				Artist = file.Artist,
				Album = file.Album,
				Title = file.Title,
				Duration = (int)file.Duration.TotalMilliseconds,
				IsMusic = file.IsMusic,
				CoverPath = file.CoverPath,
				IsReviewed = file.IsReviewed,
				CutEnabled = !string.IsNullOrEmpty(file.Path) && File.Exists(file.Path),
			};
		}
		#endregion

		#region wishlist
		/// <summary>
		/// Added wishes learn which of their tracks the collection holds.
		/// </summary>
		protected override void onWishesAddedOrRemoved(IEnumerable<WishItem> modifiedWishes, bool added)
		{
			// Removals need no work; an added wish with local copies refreshes its best local
			// track.
			if (!added)
				return;
			foreach (var wish in modifiedWishes ?? Enumerable.Empty<WishItem>())
			{
				if (wish.LocallyAvailableCount > 0)
					wish.updateBestLocalTrackInfo();
			}
		}

		protected override void onFulfillingInProgress(bool isCurrentWishlistChanged, bool isAnyWishlistFulfilling, bool isCurrentWishlistFulfilling)
		{
			// The flags are only stored for readers of the two properties; no event is raised.
			IsAnyWishlistFulfilling = isAnyWishlistFulfilling;
			IsCurrentWishlistFulfilling = isCurrentWishlistFulfilling;
		}
		#endregion
	}
}
