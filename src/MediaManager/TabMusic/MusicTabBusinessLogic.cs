using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using IxroVex.MM;
using jData.media;
using MediaManager.Model;
using MediaManager.ViewModel;
using Music;

namespace MediaManager.TabMusic
{
	/// <summary>
	/// The organizer's music tab as part of the Music area: it shows the files of the own
	/// collection for the main item (an artist, a track, a genre or all music), offers the own
	/// artists, tracks, albums and genres as proposals of the search box, and keeps the view
	/// (overview, rich list, column table, news) that its history entries remember.
	/// </summary>
	public class MusicTabBusinessLogic : IMusicTabBusinessLogic
	{
		private readonly IDataProvider dataProvider;

		public MusicTabBusinessLogic(IDataProvider dataProvider)
		{
			this.dataProvider = dataProvider;
			OverviewBusinessLogic = new OverviewBusinessLogic();
			dataProvider.DataChanged += (s, e) => updateShownFiles();
		}

		public OverviewBusinessLogic OverviewBusinessLogic { get; private set; }

		public ViewDisplayTypes CurrentView { get; private set; } = ViewDisplayTypes.TABULAR_BACKVIEW;
		public string CurrentArtist { get; private set; }
		public string CurrentGenre { get; private set; }
		public MediaFileVm SelectedTrack { get; private set; }

		/// <summary>
		/// The files the tab shows for the current selection.
		/// </summary>
		public List<MediaFile> ShownFiles { get; private set; } = new List<MediaFile>();

		public event EventHandler SelectionChanged;

		#region IMusicTabBusinessLogic
		public void BrowseToArtist(string artist)
		{
			CurrentArtist = string.IsNullOrWhiteSpace(artist) ? null : artist.Trim();
			CurrentGenre = null;
			SelectedTrack = null;
			updateShownFiles();
		}

		public void BrowseToTrack(MediaFileVm track)
		{
			CurrentArtist = track?.Entity?.ArtistToUse;
			CurrentGenre = null;
			SelectedTrack = track;
			updateShownFiles();
		}

		public void BrowseToGenre(string genre)
		{
			CurrentGenre = string.IsNullOrWhiteSpace(genre) ? null : genre.Trim();
			CurrentArtist = null;
			SelectedTrack = null;
			updateShownFiles();
		}

		public void ChangeView(ViewDisplayTypes viewtype)
		{
			CurrentView = viewtype;
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// An entry for the item in the current view; none for items that ask for no history.
		/// </summary>
		public HistoryItem CreateHistoryItem(SearchProposalItem mainItemSelection)
		{
			if (mainItemSelection == null || mainItemSelection.DontCreateHistoryItem)
				return null;
			return new MoHistoryItem(mainItemSelection, CurrentView);
		}
		#endregion

		private void updateShownFiles()
		{
			IEnumerable<MediaFile> files = dataProvider.MediaFiles.Where(f => !f.IsSearchResult && f.IsMusic && (f.Device == null || f.Device.IsEnabled));
			if (SelectedTrack != null)
				files = files.Where(f => ReferenceEquals(f, SelectedTrack.Entity) || (string.Equals(f.ArtistToUse, SelectedTrack.Entity.ArtistToUse, StringComparison.OrdinalIgnoreCase) && string.Equals(f.Title, SelectedTrack.Entity.Title, StringComparison.OrdinalIgnoreCase)));
			else if (CurrentArtist != null)
				files = files.Where(f => string.Equals(f.ArtistToUse, CurrentArtist, StringComparison.OrdinalIgnoreCase));
			else if (CurrentGenre != null)
				files = files.Where(f => string.Equals((f.Genre ?? string.Empty).Trim(), CurrentGenre, StringComparison.OrdinalIgnoreCase));
			ShownFiles = files.ToList();
			updateOverview();
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The overview shows the shown files as track tiles, and the albums and artists they
		/// belong to as album and artist tiles.
		/// </summary>
		private void updateOverview()
		{
			var overview = OverviewBusinessLogic.DataModel;
			var shown = new HashSet<MediaFile>(ShownFiles);
			Action update = () =>
			{
				overview.Tracks.Clear();
				foreach (var file in ShownFiles)
					overview.Tracks.Add(new OverviewTrackItem_MoTab(dataProvider.GetVm(file) as MediaFileVm ?? new MediaFileVm(file)));
				overview.Albums.Clear();
				foreach (var album in dataProvider.Albums.Where(a => a.Files.Any(shown.Contains)))
					overview.Albums.Add(new OverviewAlbumItem_MoTab(album));
				overview.Artists.Clear();
				foreach (var artist in dataProvider.Artists.Where(a => a.Files.Any(shown.Contains)))
					overview.Artists.Add(new OverviewArtistItem_MoTab(artist));
			};
			UIDispatcher.BeginInvoke(update);
		}

		#region IMusicChildBusinessLogic
		public MainItemButtonStates MainItemButtonState
		{
			get { return ShownFiles.Count > 0 ? MainItemButtonStates.CanPlay : MainItemButtonStates.None; }
		}

		public void SearchByItemFromHistory(HistoryItem historyItem)
		{
			var moItem = historyItem as MoHistoryItem;
			if (moItem != null)
				ChangeView(moItem.TabType);
			if (historyItem?.MainProposalItem != null)
				apply(historyItem.MainProposalItem);
		}

		/// <summary>
		/// The own artists, tracks, albums and genres that start with the text (ignoring case),
		/// at most limit of each kind; item ids are numbered from 1.
		/// </summary>
		public SearchProposalResults GetCustomSearchProposalResults(string text, int limit)
		{
			var result = new SearchProposalResults();
			string prefix = (text ?? string.Empty).Trim();
			if (prefix.Length == 0)
				return result;
			int max = limit > 0 ? limit : int.MaxValue;
			int id = 1;

			foreach (var artist in dataProvider.Artists.Where(a => starts(a.Name, prefix)).Take(max))
				result.artists.Add(new Artist { artist = artist.Name, itemID = id++ });
			foreach (var file in dataProvider.MediaFiles.Where(f => !f.IsSearchResult && f.IsMusic && starts(f.Title, prefix))
				.GroupBy(f => (f.ArtistToUse ?? string.Empty).ToLowerInvariant() + "\u0001" + f.Title.Trim().ToLowerInvariant()).Select(g => g.First()).Take(max))
				result.tracks.Add(new Track { artist = file.ArtistToUse, title = file.Title, itemID = id++ });
			foreach (var album in dataProvider.Albums.Where(a => starts(a.Name, prefix)).Take(max))
				result.albums.Add(new Album { name = album.Name, artist = album.Artist, itemID = id++ });
			foreach (var genre in dataProvider.Genres.Where(g => starts(g.Name, prefix)).Take(max))
				result.genres.Add(new Genre { genre = genre.Name, itemID = id++ });
			return result;
		}

		private static bool starts(string text, string prefix)
		{
			return !string.IsNullOrEmpty(text) && text.Trim().StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase);
		}

		public void OnSelectionDoneInSearchProposals(SearchProposalItem proposalItem, bool selectionWasMadeInEditBox)
		{
			apply(proposalItem);
		}

		public bool ApplyMainItemSelection()
		{
			var mainItem = MusicBusinessLogic.Instance.DataModel.MainItemSelection;
			if (!IsProposalValid(mainItem))
				return false;
			apply(mainItem);
			return true;
		}

		private void apply(SearchProposalItem proposal)
		{
			if (proposal is ArtistProposal)
				BrowseToArtist(proposal.ArtistName);
			else if (proposal is ArtistTrackProposal || proposal is TrackProposal)
			{
				var file = dataProvider.GetFiles(proposal.ArtistName, proposal.TrackTitle).FirstOrDefault()
					?? dataProvider.MediaFiles.FirstOrDefault(f => string.Equals((f.Title ?? string.Empty).Trim(), (proposal.TrackTitle ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
				if (file != null)
					BrowseToTrack(dataProvider.GetVm(file) as MediaFileVm);
			}
			else if (proposal is GenreProposal)
				BrowseToGenre((proposal as GenreProposal).Name);
			else if (proposal is SpecialProposal_MyMusic)
				BrowseToArtist(null);
		}

		/// <summary>
		/// Valid are the own music as a whole and the artists, tracks and genres the collection
		/// holds.
		/// </summary>
		public bool IsProposalValid(SearchProposalItem proposal)
		{
			if (proposal is SpecialProposal_MyMusic)
				return true;
			if (proposal is ArtistProposal)
				return dataProvider.Artists.Any(a => string.Equals(a.Name, (proposal.ArtistName ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
			if (proposal is ArtistTrackProposal || proposal is TrackProposal)
				return dataProvider.MediaFiles.Any(f => !f.IsSearchResult && string.Equals((f.Title ?? string.Empty).Trim(), (proposal.TrackTitle ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)
					&& (string.IsNullOrEmpty(proposal.ArtistName) || string.Equals(f.ArtistToUse, proposal.ArtistName.Trim(), StringComparison.OrdinalIgnoreCase)));
			if (proposal is GenreProposal)
				return dataProvider.Genres.Any(g => string.Equals(g.Name, (proposal as GenreProposal).Name, StringComparison.OrdinalIgnoreCase));
			return false;
		}

		public bool IsMainItemValid(SearchProposalItem proposalItem, out string invalidMessage)
		{
			if (IsProposalValid(proposalItem))
			{
				invalidMessage = null;
				return true;
			}
			invalidMessage = proposalItem == null
				? GUIUtils.GetStringResource("Music_MainItem_Invalid_Empty", "Nothing selected")
				: string.Format(GUIUtils.GetStringResource("Music_MainItem_Invalid_InMyMusic", "{0} is not in your music collection"), proposalItem.SearchProposal_DisplayText);
			return false;
		}

		/// <summary>
		/// Nothing of the collection fits the main item: the tab shows nothing selected.
		/// </summary>
		public void OnInvalidMainItem()
		{
			CurrentArtist = null;
			CurrentGenre = null;
			SelectedTrack = null;
			ShownFiles = new List<MediaFile>();
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The news view shows the current artist's files again (newest added first).
		/// </summary>
		public void RefreshNews()
		{
			updateShownFiles();
			if (CurrentView == ViewDisplayTypes.NEWS)
				ShownFiles = ShownFiles.OrderByDescending(f => f.DateAdded).ToList();
		}
		#endregion
	}
}
