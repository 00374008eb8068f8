/*
 * Carries the inputs and state for a dialog that searches for movie or TV series tags.
 * MovieAutotaggingParams is a plain data bundle: a target name, a native handle, the search input
 * and tag flags. MovieAutotaggingSearchInput keeps movie versus TV series as one flag, plus title,
 * season and episode text. MovieAutotaggingViewModel owns a single SearchInput object and copies
 * incoming input into it, so bindings keep pointing at the same instance. It also exposes the
 * searching state, the available and selected tags, and the edit, save and skip flags.
 */
using System;

namespace MOP {
	/// <summary>
	/// Public fields with no notification, so changes to it do not reach bindings.
	/// </summary>
	public class MovieAutotaggingParams {
		public string targetName;
		/// <summary>
		/// Zero means no native handle has been assigned.
		/// </summary>
		public IntPtr nativeTarget = IntPtr.Zero;
		public MovieAutotaggingSearchInput searchInput;
		public bool autoSearch;

		public bool canEditTags;
		public bool isSaveTags;
		public bool isSkipTags;
	}
	public class MovieAutotaggingSearchInput : ManagedInterfaces.BindableObject {

		protected bool isMovie = true;

		/// <summary>
		/// Both names are announced because IsTVSeries is the negation of the same field.
		/// </summary>
		public bool IsMovie {
			get { return isMovie; }
			set { SetAndNotify(ref isMovie, value, nameof(IsMovie), nameof(IsTVSeries)); }
		}
		public bool IsTVSeries {
			get { return !isMovie; }
			set {
				// The state changes only when the new TV series value equals the current movie
				// flag. For example, with isMovie true, setting IsTVSeries to true stores false
				// and raises both notifications, while setting it to false does nothing.
				if (isMovie == value) {
					isMovie = !value;
					Notify(nameof(IsMovie));
					Notify(nameof(IsTVSeries));
				}
			}
		}

		protected string title;
		public string Title {
			get { return title; }
			set { SetAndNotify(ref title, value); }
		}
		protected string seasonNr;
		public string SeasonNr {
			get { return seasonNr; }
			set { SetAndNotify(ref seasonNr, value); }
		}
		protected string episodeNr;
		public string EpisodeNr {
			get { return episodeNr; }
			set { SetAndNotify(ref episodeNr, value); }
		}
	}
	public class MovieAutotaggingViewModel : ManagedInterfaces.BindableObject {
		protected string mainInstruction;
		/// <summary>
		/// Clears only the searching flag. Tags, input and the other flags keep their values.
		/// </summary>
		public void reset() {
			IsSearching = false;
		}


		public string MainInstruction {
			get { return mainInstruction; }
			set { SetAndNotify(ref mainInstruction, value); }
		}

		/// <summary>
		/// Created once and never replaced, so views bound to SearchInput stay attached.
		/// setSearchInput copies values into it.
		/// </summary>
		private MovieAutotaggingSearchInput searchInput = new MovieAutotaggingSearchInput();
		public MovieAutotaggingSearchInput SearchInput {
			get { return searchInput; }
		}
		/// <summary>
		/// Copies the fields one by one, so each raises its own notification. A null argument
		/// throws a NullReferenceException.
		/// </summary>
		public void setSearchInput(MovieAutotaggingSearchInput searchInput) {
			this.searchInput.IsMovie = searchInput.IsMovie;
			this.searchInput.Title = searchInput.Title;

			// Season and episode are kept only for TV series. For movies, both are cleared to
			// empty strings so that stale values from an earlier series search are dropped.
			if (!searchInput.IsMovie) {
				this.searchInput.SeasonNr = searchInput.SeasonNr;
				this.searchInput.EpisodeNr = searchInput.EpisodeNr;
			}
			else {
				this.searchInput.SeasonNr = string.Empty;
				this.searchInput.EpisodeNr = string.Empty;
			}
		}

		protected bool isSearching;
		public bool IsSearching {
			get { return isSearching; }
			set { SetAndNotify(ref isSearching, value); }
		}
		/// <summary>
		/// Created up front and exposed without a setter, so the list object itself stays the same
		/// for the life of the view model.
		/// </summary>
		protected ManagedInterfaces.TagsListViewModel availableTags = new ManagedInterfaces.TagsListViewModel();
		public ManagedInterfaces.TagsListViewModel AvailableTags {
			get { return availableTags; }
		}

		protected ManagedInterfaces.TagsViewModel selectedTags;

		public ManagedInterfaces.TagsViewModel SelectedTags {
			get { return selectedTags; }
			set { SetAndNotify(ref selectedTags, value); }
		}

		protected bool canEditTags;
		/// <summary>
		/// Determines if dialog will show the tag viewing controls for editing
		/// </summary>
		public bool CanEditTags {
			get { return canEditTags; }
			set { SetAndNotify(ref canEditTags, value); }
		}
		protected bool isSaveTags;

		public bool IsSaveTags {
			get { return isSaveTags; }
			set { SetAndNotify(ref isSaveTags, value); }
		}
		protected bool isSkipTags;

		public bool IsSkipTags {
			get { return isSkipTags; }
			set { SetAndNotify(ref isSkipTags, value); }
		}
	}
}
