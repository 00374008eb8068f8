/*
 * Coordinates music search across the MO tab's child logic and the search child logic.
 * GetCustomSearchProposalResults queries both sources, puts MO matches first in each server list,
 * trims each category and adds favorite-list matches. Selecting a proposal goes through
 * SetMainItem into MusicDataModel. There, changing MainItemSelection files the previous view into
 * a history capped at 25 entries and creates a history item for the new one. Validation and
 * application of that selection are then handed to whichever child logic matches the current tab.
 * The dropdown of fixed entries, favorite lists and grouped genres is built once in the
 * constructor and refreshed on skin changes.
 */
using IxroVex;
using IxroVex.Favorites;
using jData;
using jData.broadcast.radio;
using jData.favorites;
using jData.media;
using ManagedInterfaces;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GUIUtils = BelsaTra.Utils.GUIUtils;
using MusicBusinessLogicBase = SearchMusic.SearchMusicBusinessLogic;
using Track = jData.media.Track;
using Artist = jData.media.Artist;
using MediaManager.ViewModel;
using MM = IxroVex.MM;

namespace Music
{
	public class MusicBusinessLogic
	{
		/// <summary>
		/// The singleton's only constructor. It builds the dropdown items once, then on every skin
		/// change clears the cached genre list and refreshes favorites and genre validity.
		/// </summary>
		private MusicBusinessLogic()
		{
			BuildSearchProposalDropdownItemDataModels();
			MainWndBase.SkinChangedEvent += () =>
			{
				NewArtistBrowser.ArtistsDataProvider.ClearGenresAndSuperGenresList();
				UpdateDropdownItems();
			};
		}

		#region Public Properties
		public static MusicBusinessLogic Instance { get; } = new MusicBusinessLogic();

		public MusicDataModel DataModel { get; } = new MusicDataModel();

		public MusicBusinessLogicBase SearchBusinessLogic => Wishlist.WishesAndSearchBusinessLogicBase.Instance;
		public IMusicChildBusinessLogic MoChildBusinessLogic => MM.MMHolder.MoManager.MusicTabBusinessLogic;
		/// <summary>
		/// Re-evaluated on every access, so two reads can return different child logics if the tab
		/// changes between them.
		/// </summary>
		public IMusicChildBusinessLogic CurrentChildBusinessLogic => DataModel.IsMoTab ? MoChildBusinessLogic : SearchBusinessLogic;
		public Func<TormeraTabViews, bool> ChangeMainTabAction { get; set; }
		#endregion Public Properties


		#region Search Logic
		/// <summary>
		/// Both child logics are queried with the same limit. The search result object is mutated
		/// and returned, so MO matches end up inside it. When the search side returns null, the MO
		/// result comes back as is: no merging, trimming, flags or favlists.
		/// </summary>
		public SearchProposalResults GetCustomSearchProposalResults(string text, int limit)
		{
			var moResult = MoChildBusinessLogic.GetCustomSearchProposalResults(text, limit);
			var searchResults = SearchBusinessLogic.GetCustomSearchProposalResults(text, limit);

			// MO genres are dropped unless the left column mode is GenreAlbumSortUniverse or
			// ShowGenres is on.
			if (ManagedConfig.MediaManagerConfig.Instance.LeftColumnsMode != ManagedConfig.MediaManagerConfig.LeftColumnsModes.GenreAlbumSortUniverse
				&& !ManagedConfig.MediaManagerConfig.Instance.ShowGenres)
			{
				moResult.genres.Clear();
			}

			if (searchResults == null)
			{
				return moResult;
			}

			//MO and search result lists get combined.
			MergeLists<Genre>(moResult.genres, searchResults.genres,
				g => g.genre,
				mergeItemAction: MergeGenreItem);

			MergeLists<Artist>(moResult.artists, searchResults.artists,
				a => a.artist,
				mergeItemAction: MergeArtistItem);

			MergeLists<Album>(moResult.albums, searchResults.albums,
				a => a.name,
				mergeItemAction: MergeAlbumItem);

			MergeLists<Track>(moResult.tracks, searchResults.tracks,
				t => t.title,
				mergeItemAction: MergeTrackItem);

			// Only the itemID is carried over here, because no item merge action is given for
			// these tracks.
			MergeLists<Track>(moResult.tracksForAnyArtist, searchResults.tracksForAnyArtist,
				t => t.title);


			// Trimming happens after merging, and merged MO items sit at the front, so server-only
			// items at the tail are removed first. The autocomplete item survives trimming even
			// when it is last. Styles are trimmed before the favlists are added, so styles can
			// grow past 4 by up to limit favlists.
			var autocompleteItem = searchResults.autocompleteItem;
			LimitList(searchResults.styles, 4, autocompleteItem);
			LimitList(searchResults.artists, 4, autocompleteItem);
			LimitList(searchResults.tracks, 4, autocompleteItem);
			LimitList(searchResults.genres, 4, autocompleteItem);
			LimitList(searchResults.albums, 4, autocompleteItem);
			LimitList(searchResults.stations, 2, autocompleteItem);
			LimitList(searchResults.compilations, 2, autocompleteItem);
			LimitList(searchResults.tracksForAnyArtist, 2, autocompleteItem);

			// Spaces are stripped here and, inside MatchText, from the source too. MatchText then
			// does a case-insensitive prefix test, so "my mu" becomes "mymu" and matches a source
			// "My Music" (stripped to "MyMusic").
			text = text.Replace(" ", "");
			if(MatchText(GUIUtils.GetStringResource("Search_GenreMenuItem_MyMusic"), text))
			{
				searchResults.hasMyMusic = true;
			}
			if (MatchText(GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts"), text))
			{
				searchResults.hasTopCharts = true;
			}

			// Favlists whose names start with the text are turned into Favlist items, at most
			// limit of them, and appended after the trimmed styles.
			var matchingFavlists = FavoritesDataModel.Instance.AllFavLists
				.Where(f => MatchText(f.Name, text))
				.Take(limit)
				.Select(f => new Favlist { favlistUID = f.Uid, name = f.Name, colorIndex = f.ColorIndex, isActive = f.IsActive, countFavorites = f.Count });
			searchResults.styles.AddRange(matchingFavlists);

			return searchResults;
		}

		private static bool MatchText(string sourceText, string text)
		{
			return sourceText.Replace(" ", "").StartsWith(text, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// For each local item, finds the first server item whose key is equal after trimming,
		/// ignoring case. The key function must not return null because Trim is called on it. Only
		/// the first local item matching a given server item takes over its itemID, but the merge
		/// action runs for every match. Matched server items are removed, then all local items go
		/// in front in their own order. Example: local [A, b], server [B, C] gives [A, b, C], and b
		/// takes B's itemID and UIDs.
		/// </summary>
		private static void MergeLists<T>(List<T> localSource, List<T> serverSource,
			Func<T, string> mainPropertyFunc, Action<T, T> mergeItemAction = null)
			where T : CommonDataListItem
		{
			var matchedServerItems = new List<T>();
			foreach (var localItem in localSource)
			{
				var serverItem = serverSource.FirstOrDefault(s =>
					string.Equals(mainPropertyFunc(localItem).Trim(), mainPropertyFunc(s).Trim(), StringComparison.OrdinalIgnoreCase));
				if (serverItem != null)
				{
					if (!matchedServerItems.Contains(serverItem))
					{
						localItem.itemID = serverItem.itemID;
					}
					mergeItemAction?.Invoke(localItem, serverItem);
					matchedServerItems.Add(serverItem);
				}
			}
			matchedServerItems.ForEach(i => serverSource.Remove(i));
			serverSource.InsertRange(0, localSource);
		}

		/// <summary>
		/// Each Merge*Item method copies only non-empty server UIDs, so an empty server UID leaves
		/// the local value in place.
		/// </summary>
		private void MergeGenreItem(Genre localItem, Genre serverItem)
		{
			if (!string.IsNullOrEmpty(serverItem.genreUID))
			{
				localItem.genreUID = serverItem.genreUID;
			}
		}

		private void MergeArtistItem(Artist localItem, Artist serverItem)
		{
			if (!string.IsNullOrEmpty(serverItem.artistUID))
			{
				localItem.artistUID = serverItem.artistUID;
			}
		}

		private void MergeAlbumItem(Album localItem, Album serverItem)
		{
			if (!string.IsNullOrEmpty(serverItem.albumUID))
			{
				localItem.albumUID = serverItem.albumUID;
			}
		}

		private void MergeTrackItem(Track localItem, Track serverItem)
		{
			if (!string.IsNullOrEmpty(serverItem.artistUID))
			{
				localItem.artistUID = serverItem.artistUID;
			}
			if (!string.IsNullOrEmpty(serverItem.albumUID))
			{
				localItem.albumUID = serverItem.albumUID;
			}
			if (!string.IsNullOrEmpty(serverItem.trackUID))
			{
				localItem.trackUID = serverItem.trackUID;
			}
		}

		/// <summary>
		/// Artists, tracks, tracks for any artist, albums, genres, stations and compilations, in
		/// that order. Styles and the added favlists are not included.
		/// </summary>
		public static IEnumerable<CommonDataListItem> GetAllProposals(SearchProposalResults searchProposalResults) => searchProposalResults.artists.OfType<CommonDataListItem>()
			.Concat(searchProposalResults.tracks)
			.Concat(searchProposalResults.tracksForAnyArtist)
			.Concat(searchProposalResults.albums)
			.Concat(searchProposalResults.genres)
			.Concat(searchProposalResults.stations)
			.Concat(searchProposalResults.compilations);

		/// <summary>
		/// Removes from the end until Count equals limit. When the last item is the autocomplete
		/// item, the one before it is removed instead. Example: limit 4, six items, last is
		/// autocomplete: indices 4 and then 3 are removed, leaving four with the autocomplete item
		/// last. A null last item is removed.
		/// </summary>
		private static void LimitList<T>(List<T> list, int limit, int autoCompleteItem) where T : CommonDataListItem
		{
			while (limit < list.Count)
			{
				var index = list.Count-1;
				if (list[index]?.itemID == autoCompleteItem)
				{
					index--;
				}
				list.RemoveAt(index);
			}
		}

		#endregion Search Logic


		#region Search Proposal Logic
		/// <summary>
		/// A null proposal is ignored. Otherwise the main item is set first, then the current child
		/// logic is told about the selection.
		/// </summary>
		public void SelectionDoneInSearchProposals(SearchProposalItem proposalItem, bool selectionWasMadeInEditBox)
		{
			if (null == proposalItem)
			{
				return;
			}
			SetMainItem(proposalItem);
			CurrentChildBusinessLogic?.OnSelectionDoneInSearchProposals(proposalItem, selectionWasMadeInEditBox);
		}

		/// <summary>
		/// The concept is applied before the selection changes. The selection is applied only when
		/// it actually changed and applyConcept is true. News is refreshed on every call, even when
		/// the item is unchanged.
		/// </summary>
		public void SetMainItem(SearchProposalItem item, bool applyConcept = true)
		{
			var concept = item.getTormeraConcept();
			if(concept != null)
			{
				TormeraConcept.setNewTormeraConcept(concept);
			}

			if (DataModel.ChangeMainItemSelection(item) && applyConcept)
			{
				ApplyMainItemSelection();
			}
			CurrentChildBusinessLogic.RefreshNews();
		}

		/// <summary>
		/// The child's ApplyMainItemSelection runs only if validation passed, and its result
		/// overwrites IsMainItemValid. Either kind of failure ends in OnInvalidMainItem.
		/// </summary>
		public void ApplyMainItemSelection()
		{
			CheckIfMainItemIsValid();
			if (DataModel.IsMainItemValid)
			{
				DataModel.IsMainItemValid = CurrentChildBusinessLogic.ApplyMainItemSelection();
			}

			if (!DataModel.IsMainItemValid)
			{
				CurrentChildBusinessLogic.OnInvalidMainItem();
			}
		}
		#endregion Search Proposal Logic

		#region Search History Logic
		/// <summary>
		/// With a null item, entries are popped from the front of history until one can be applied
		/// or history is empty. Example: [X not applicable, Y applicable] pops both and uses Y. If
		/// the last one popped cannot be applied, nothing happens. The current history items are
		/// reset so that the later SetMainItem does not push the view being left back into history.
		/// A given item is just removed from history.
		/// </summary>
		public void SearchByItemFromHistory(HistoryItem item)
		{
			var model = DataModel;
			if (item == null)
			{
				for (; model.HistoryItems.Any() && (item == null || !item.CanApplyHistoryItem); item = model.PopFromItemHistory()){ }
				if (item != null && !item.CanApplyHistoryItem)
					item = null;
				model.ResetCurrentHistoryItems();
			}
			else
			{
				model.RemoveFromItemHistory(item);
			}
			
			if (item == null)
			{
				return;
			}
			// The tab is switched first so that CurrentChildBusinessLogic refers to the child for
			// the item's tab before it restores the item.
			ChangeMainTabAction?.Invoke(item.MainTab);
			CurrentChildBusinessLogic.SearchByItemFromHistory(item);
			SetMainItem(item.MainProposalItem);
		}
		#endregion Search History Logic

		#region Proposal Validation
		public bool IsProposalValidInCurrentTab(SearchProposalItem proposal)
		{
			return CurrentChildBusinessLogic.IsProposalValid(proposal);
		}

		/// <summary>
		/// Validity and its message are always written together from one child call.
		/// </summary>
		public void CheckIfMainItemIsValid()
		{
			DataModel.IsMainItemValid = CurrentChildBusinessLogic.IsMainItemValid(DataModel.MainItemSelection, out var invalidMainItemMessage);
			DataModel.InvalidMainItemMessage = invalidMainItemMessage;
		}
		#endregion Proposal Validation


		#region Dropdown
		/// <summary>
		/// Order: edit-favorites, top charts, my music, separator, the two import entries if
		/// allowed, genre label, genre groups. Favorite entries are inserted later at the front by
		/// UpdateFavoriteDropdownItems.
		/// </summary>
		private void BuildSearchProposalDropdownItemDataModels()
		{
			List<SearchProposalDropdownItemDataModel> itemDataModels = new List<SearchProposalDropdownItemDataModel>();

			//items for favlists, genres and charts:
			itemDataModels.Add(new SearchProposalDropdownItemDataModel_EditFavorites { HeaderText = GUIUtils.GetStringResource("EditStyles"), });

			itemDataModels.Add(new SearchProposalDropdownItemDataModel
			{
				IconImageSource = GUIUtils.GetResource("ic_genre_topCharts"),
				HeaderText = GUIUtils.GetStringResource("Search_GenreMenuItem_TopCharts"),
				ClickCommand = new RelayCommand(() => SetMainItem(new SpecialProposal_TopCharts()))
			});
			itemDataModels.Add(new SearchProposalDropdownItemDataModel
			{
				IconImageSource = GUIUtils.GetResource("ic_genre_myMusic"),
				HeaderText = GUIUtils.GetStringResource("Search_GenreMenuItem_MyMusic"),
				ClickCommand = new RelayCommand(() => SetMainItem(new SpecialProposal_MyMusic()))
			});
			
			itemDataModels.Add(new SearchProposalDropdownItemDataModel_Separator());

			if (TormeraInfo.Instance.AllowImportExportPlaylists)
			{
				itemDataModels.Add(new SearchProposalDropdownItemDataModel_Import { HeaderText = GUIUtils.GetStringResource("ImportPlaylistFromPlugin") });
				itemDataModels.Add(new SearchProposalDropdownItemDataModel_Import { HeaderText = GUIUtils.GetStringResource("ImportPlaylistFromWebsite"), IsWebsite = true });
			}
			itemDataModels.Add(new SearchProposalDropdownItemDataModel_Label { HeaderText = GUIUtils.GetStringResource("ArtistBrowser_GenreProposalGroup", "Genres") });
			var genreItems = BuildGenreItemDataModels(OnGenreItemSelected);
			foreach (var genreItem in genreItems)
			{
				itemDataModels.Add(genreItem);
			}

			DataModel.SearchDropdownItems = new System.Collections.ObjectModel.ObservableCollection<SearchProposalDropdownItemDataModel>(itemDataModels);
		}

		/// <summary>
		/// A new group item starts whenever MajorGenre differs from the previous item's, so the
		/// source must list each major genre's items together. The group icon comes from the
		/// group's first item. Super-genre items make the group item clickable; the others become
		/// clickable children. Example: [Rock super, Indie (Rock), Jazz super] gives Rock with
		/// child Indie, plus Jazz.
		/// </summary>
		private List<SearchProposalDropdownItemDataModel> BuildGenreItemDataModels(Action<GenreItem> onGenreSelected)
		{
			var list = new List<SearchProposalDropdownItemDataModel>();
			var allGenres = NewArtistBrowser.ArtistsDataProvider.getAllGenresAndSuperGenres();

			var majorGenre = string.Empty;
			SearchProposalDropdownItemDataModel_Genre majorItem = null;
			foreach (GenreItem genreItem in allGenres.Where(g => !g.GenreDisplayName.Equals(@"Charts")))
			{
				SearchProposalDropdownItemDataModel_Genre childItem = new SearchProposalDropdownItemDataModel_Genre
				{
					HeaderText = genreItem.GenreDisplayName
				};

				if (majorItem == null || !majorGenre.Equals(genreItem.MajorGenre))
				{
					majorItem = new SearchProposalDropdownItemDataModel_Genre
					{
						IconImageSource = ImageUtils.GetImageFromUrl(genreItem.GenreDisplayImageUrl),
						HeaderText = majorGenre = genreItem.MajorGenre
					};
					list.Add(majorItem);
				}
				if (!genreItem.IsSuperGenre)
				{
					childItem.ClickCommand = new RelayCommand<GenreItem>(onGenreSelected);
					childItem.CommandParameter = genreItem;
					majorItem.Children.Add(childItem);
				}
				else
				{
					majorItem.CommandParameter = genreItem;
					majorItem.ClickCommand = new RelayCommand<GenreItem>(onGenreSelected);
				}
			}
			return list;
		}
		
		private void OnGenreItemSelected(GenreItem genreItem)
		{
			SetMainItem(new GenreProposal(genreItem.GenreUID, genreItem.GenreDisplayName, genreItem.GenreDisplayImageUrl));
		}
		#endregion Dropdown

		/// <summary>
		/// Favorites are refreshed first, then each genre group's validity is recalculated for the
		/// current tab.
		/// </summary>
		public void UpdateDropdownItems()
		{
			UpdateFavoriteDropdownItems();
			MarkUnavailableGernes(DataModel.SearchDropdownItems.OfType<SearchProposalDropdownItemDataModel_Genre>(), 
				GetAllowedGenres());
		}

		/// <summary>
		/// Removes the old favorite entries, then inserts the current favlists at index 0 in
		/// reverse. [F1, F2] inserts F2, then F1, so the list starts F1, F2.
		/// </summary>
		private void UpdateFavoriteDropdownItems()
		{
			var items = DataModel.SearchDropdownItems;
			if (items == null)
			{
				return;
			}

			foreach (var item in items.OfType<SearchProposalDropdownItemDataModel_Favorite>().ToList())
			{
				items.Remove(item);
			}

			var favlistItems = FavoritesDataModel.Instance.AllFavLists.Select(favlistItem => new SearchProposalDropdownItemDataModel_Favorite(favlistItem)
			{
				HeaderText = favlistItem.Name,
				ClickCommand = new RelayCommand(async () => await SetFavoriteItem(favlistItem)),
				CommandParameter = favlistItem,
			});
			foreach (var favlistItem in favlistItems.Reverse()) // add in the right order
			{
				items.Insert(0, favlistItem);
			}
		}

		/// <summary>
		/// The favorite is set and awaited before the main item switches to that favlist.
		/// </summary>
		public async Task SetFavoriteItem(FavoriteListItem fav)
		{
			await FavoritesBusinessLogic.Instance.SetFavoriteAsync(fav);
			SetMainItem(new SpecialProposal_FavList(fav));
		}

		#region Mark Unavailable Genres
		/// <summary>
		/// A null allowed list marks everything valid. Children and group headers are matched by
		/// header text, ignoring case, and a group is checked against its own header separately
		/// from its children.
		/// </summary>
		public static void MarkUnavailableGernes(IEnumerable<SearchProposalDropdownItemDataModel_Genre> itemDataModels,
			List<string> allowedGenres)
		{
			foreach (var itemDataModel in itemDataModels)
			{
				itemDataModel.Children.ForEach(childItem =>
				{
					var childHeader = childItem.HeaderText;
					childItem.IsValid = allowedGenres?.Any(g => string.Equals(g, childHeader, StringComparison.CurrentCultureIgnoreCase)) ?? true;
				});
				itemDataModel.HasValidChildren = itemDataModel.Children.Any(c => c.IsValid);
				var header = itemDataModel.HeaderText;
				itemDataModel.IsValid = allowedGenres?.Any(g => string.Equals(g, header, StringComparison.CurrentCultureIgnoreCase)) ?? true;
			}
		}

		/// <summary>
		/// The MO tab uses the data provider's genre names. The music zoom tab uses the genre
		/// section texts, or an empty list (marking every genre invalid) when there are none. Any
		/// other tab returns null, so no genre is marked invalid.
		/// </summary>
		private List<string> GetAllowedGenres()
		{
			if (DataModel.IsMoTab)
			{
				return MM.MMHolder.DataProvider.Genres.Select(g => g.Name).ToList();
			}
			else if (DataModel.SearchDataModel.IsMusicZoomTabSelected)
			{
				return DataModel.SearchDataModel.MusicUniverseDataModel.GenresSectionDataModel.GenreList?.Select(g => g.Text)?.ToList()
					?? new List<string>();
			}
			return null;
		}
		#endregion
	}

	/// <summary>
	/// Holds the main selection, its validity and message, search history and dropdown items, and
	/// raises notifications for binding.
	/// </summary>
	public class MusicDataModel : BindableObject
	{
		public IList<HistoryItem> HistoryItems { get; } = new List<HistoryItem>();
		public SearchMusic.SearchMusicDataModel SearchDataModel { get; set; }
		public event MainItemSelectionChangedEventHandler MainItemSelectionChanged;
		/// <summary>
		/// The new value is stored before StoreCurrentHistoryItem runs. That call files the
		/// previous view's history item, and CreateHistoryItem then builds the new item from the
		/// new selection. Notifications and the event follow.
		/// </summary>
		public SearchProposalItem MainItemSelection
		{
			get
			{
				return mainItemSelection;
			}
			private set
			{
				if (!Equals(mainItemSelection, value))
				{
					var args = new MainItemSelectionChangedEventArgs(mainItemSelection, value);
					mainItemSelection = value;
					StoreCurrentHistoryItem(true);
					Notify(nameof(MainItemSelection));
					Notify(nameof(IsMainItem_FavList));
					Notify(nameof(IsMainItem_TopCharts));
					MainItemSelectionChanged?.Invoke(this, args);
					Logger.Instance().WriteLog(LogLevels.Info, $"new MainItem: {value}");
				}
			}
		}

		public bool IsMainItem_FavList => MainItemSelection is SpecialProposal_FavList;
		public bool IsMainItem_TopCharts => MainItemSelection is SpecialProposal_TopCharts;

		public bool IsMoTab => IxroVex.MainWndStatus.Instance.CurrentTabSelection == TormeraTabViews.MOTab;

		public ObservableCollection<SearchProposalDropdownItemDataModel> SearchDropdownItems
		{
			get => searchDropdownItems;
			set => SetAndNotify(ref searchDropdownItems, value);
		}

		#region Search History Items
		private const int MAX_HISTORY_ITEMS = 25;

		private HistoryItem currentMainItemHistoryItem;


		/// <summary>
		/// Returns false and changes nothing when the item equals the current one. A true result
		/// tells SetMainItem to apply the new selection.
		/// </summary>
		public bool ChangeMainItemSelection(SearchProposalItem newItem)
		{
			if (mainItemSelection.Equals(newItem))
			{
				return false;
			}
			MainItemSelection = newItem;
			return true;
		}

		

		public bool IsMainItemValid
		{
			get { return isMainItemValid; }
			set { SetAndNotify(ref isMainItemValid, value); }
		}

		public string InvalidMainItemMessage
		{
			get { return invalidMainItemMessage; }
			set { SetAndNotify(ref invalidMainItemMessage, value); }
		}

		public bool IsSearchHistoryAvailable => HistoryItems.Any();

		/// <summary>
		/// On the MO tab the MO logic builds the item from the selection. The MyMusic tab gets no
		/// history item. Other tabs ask the search data model, giving null if it is not set.
		/// </summary>
		public HistoryItem CreateHistoryItem()
		{
			if (IsMoTab)
			{
				return MM.MMHolder.MusicTabBusinessLogic.CreateHistoryItem(mainItemSelection);
			}
			if (IxroVex.MainWndStatus.Instance.CurrentTabSelection == TormeraTabViews.MyMusicTab)
			{
				return null;
			}
			return SearchDataModel?.createCurrentHistoryItem();
		}
		/// <summary>
		/// Null is ignored. An equal entry is removed first so it is only moved to the front. The
		/// oldest entry at the end is dropped once 25 are stored. Example: 25 distinct entries plus
		/// a new one leaves 25, newest first.
		/// </summary>
		public void StoreHistoryItem(HistoryItem newItem)
		{
			if (newItem == null)
			{
				return;
			}

			var recentlySearched = HistoryItems;
			var matchingItem = recentlySearched.FirstOrDefault(i => i.IsSameHistoryItem(newItem));
			recentlySearched.Remove(matchingItem);
			if (recentlySearched.Count >= MAX_HISTORY_ITEMS)
			{
				recentlySearched.RemoveAt(recentlySearched.Count - 1);
			}

			recentlySearched.Insert(0, newItem);
			Notify(nameof(IsSearchHistoryAvailable));
		}

		/// <summary>
		/// Files the current view's item before replacing it, so the previous view lands in
		/// history.
		/// </summary>
		public void StoreCurrentHistoryItem(bool createNew)
		{
			StoreHistoryItem(currentMainItemHistoryItem);

			if (createNew)
			{
				currentMainItemHistoryItem = CreateHistoryItem();
			}
		}

		public void RemoveFromItemHistory(HistoryItem item)
		{
			HistoryItems.Remove(item);
			Notify(nameof(IsSearchHistoryAvailable));
		}

		public HistoryItem PopFromItemHistory()
		{
			var item = HistoryItems.FirstOrDefault();
			if (item != null)
			{
				RemoveFromItemHistory(item);
			}
			return item;
		}

		public void ResetCurrentHistoryItems()
		{
			currentMainItemHistoryItem = null;
			SearchDataModel.CurrentProposalHistoryItem = null;
		}

		/// <summary>
		/// Files the previous tab's item and creates one for the new tab. Any matching history
		/// entry is then removed, so the current view is not also listed in history.
		/// </summary>
		public void onTabWasSwitched()
		{
			StoreCurrentHistoryItem(true);

			var currentHistory = HistoryItems.FirstOrDefault(h => currentMainItemHistoryItem?.IsSameHistoryItem(h) ?? false);
			RemoveFromItemHistory(currentHistory);
		}
		#endregion Search History Items



		#region Preset
		/// <summary>
		/// The defaults are flagged DontCreateHistoryItem. The initial selection is top charts when
		/// search is available and my music otherwise.
		/// </summary>
		private static SearchProposalItem defaultLoadTabItem = new SpecialProposal_TopCharts { DontCreateHistoryItem = true };
		private static SearchProposalItem defaultPCTabItem = new SpecialProposal_MyMusic { DontCreateHistoryItem = true };

		SearchProposalItem mainItemSelection = IxroVex.TormeraInfo.Instance.HasSearch ? defaultLoadTabItem : defaultPCTabItem;
		private bool isMainItemValid;

		string invalidMainItemMessage;
		ObservableCollection<SearchProposalDropdownItemDataModel> searchDropdownItems = new ObservableCollection<SearchProposalDropdownItemDataModel>();
		#endregion Properties
	}

	#region Dropdown
	public class SearchProposalDropdownItemDataModel : BindableObject
	{
		public object IconImageSource { get; set; }
		public string HeaderText { get; set; }
		public ICommand ClickCommand { get; set; }
		public object CommandParameter { get; set; }
	}

	public class SearchProposalDropdownItemDataModel_Favorite : SearchProposalDropdownItemDataModel
	{
		/// <summary>
		/// IconImageSource holds the favlist item itself rather than an image.
		/// </summary>
		public SearchProposalDropdownItemDataModel_Favorite(FavoriteListItem favlistItem)
		{
			IconImageSource = FavlistItem = favlistItem;
		}
		public FavoriteListItem FavlistItem { get; }
	}

	public class SearchProposalDropdownItemDataModel_EditFavorites : SearchProposalDropdownItemDataModel
	{ }
	public class SearchProposalDropdownItemDataModel_Import : SearchProposalDropdownItemDataModel
	{
		/// <summary>
		/// Set only on the website import entry, to tell it apart from the plugin import entry.
		/// </summary>
		public bool IsWebsite { get; set; }
	}
	public class SearchProposalDropdownItemDataModel_Label : SearchProposalDropdownItemDataModel
	{ }
	#endregion
}
