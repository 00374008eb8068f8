/*
 * Base view model for a cancellable movie search driven by three commands. OnSearch moves
 * SearchState from Searching to Finished and calls the subclass hooks in order: OnSearchStarted,
 * OnSearching on a background task, then OnSearchFinished with its result. Any exception or late
 * cancellation sets the state back to NotStarted. Cancel signals the current search's token, and
 * Back only resets the state.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#region MediaManager
using MediaManager.Utils;
#endregion MediaManager

namespace MOP
{
    public abstract class MovieSearcherViewModelBase : BindableObject
    {
        /// <summary>
        /// Static, so all subclasses share one logger, named after the runtime type of the first
        /// instance constructed.
        /// </summary>
        protected static log4net.ILog logger;

		protected CancellationTokenSource searchCancellationTokenSource;

        public MovieSearcherViewModelBase()
        {
            if (logger == null)
            {
                logger = log4net.LogManager.GetLogger(Name);
            }

            SearchCommand = new RelayCommand(OnSearch);
            CancelCommand = new RelayCommand(OnCancel);
            BackCommand = new RelayCommand(OnBack);
        }

        public virtual string Name => this.GetType().Name;

        /// <summary>
        /// Read-only so bindings keep one instance; the SearchInput setter copies values into it
        /// instead of replacing it.
        /// </summary>
        private readonly MovieAutotaggingSearchInput searchInput = new MovieAutotaggingSearchInput();

        public MovieAutotaggingSearchInput SearchInput
        {
            get
            {
                return this.searchInput;
            }
            set
            {
                this.searchInput.IsMovie = value.IsMovie;
                this.searchInput.Title = value.Title;
                // For a movie, season and episode are forced to "0" whatever the input holds; for
                // a series they are copied as given.
                if (value.IsMovie)
                {
                    this.searchInput.SeasonNr = "0";
                    this.searchInput.EpisodeNr = "0";
                }
                else
                {
                    this.searchInput.SeasonNr = value.SeasonNr;
                    this.searchInput.EpisodeNr = value.EpisodeNr;
                }
            }
        }


        private IxroVex.SimpleSearchState searchState;
        public IxroVex.SimpleSearchState SearchState
        {
            get { return this.searchState; }
            set { SetAndNotify(ref this.searchState, value); }
        }

        public System.Windows.Input.ICommand SearchCommand { get; }

        public System.Windows.Input.ICommand CancelCommand { get; }

        public System.Windows.Input.ICommand BackCommand { get; }

        private async void OnSearch()
        {
            this.SearchState = IxroVex.SimpleSearchState.Searching;
            logger.Info($"{this.Name}: search started for {this.searchInput}");
            try
            {
                this.OnSearchStarted();
                //// Just a workaround, since await Task.Run(...) doesn't support cancellation
                this.searchCancellationTokenSource = new CancellationTokenSource();
                // Each search gets a new token source, so Cancel affects only the latest run.
                object result = await TaskUtil.RunWithForcedCancellation(this.OnSearching, this.searchCancellationTokenSource.Token);

                this.OnSearchFinished(result);

                // A cancel that arrives after the task completed still lets OnSearchFinished run,
                // but throws here, so the catch leaves the state at NotStarted instead of
                // Finished.
                this.searchCancellationTokenSource.Token.ThrowIfCancellationRequested();
                this.SearchState = IxroVex.SimpleSearchState.Finished;

            }
            catch (Exception ex)
            {
                // As an async void method it must not let exceptions escape, so every failure,
                // including cancellation, is logged here and resets the state.
                logger.Error($"{nameof(MovieSearcherViewModelBase)}.{nameof(this.OnSearch)}:\n{ExceptionHelper.GetExceptionMessage(ex, true)}");
                this.SearchState = IxroVex.SimpleSearchState.NotStarted;
            }
        }

        protected abstract void OnSearchStarted();

        /// <summary>
        /// Performs the actual search, use RunWithForcedCancellation to allow cancelling
        /// </summary>
        /// <remarks>Do not throw any exceptions from here, else RunWithForcedCancellation will throw an AggregateException</remarks>
        protected abstract object OnSearching();

        protected abstract void OnSearchFinished(object result);
		
		private void OnCancel()
        {
            // Null-conditional because no token source exists before the first search.
            this.searchCancellationTokenSource?.Cancel();
        }

        private void OnBack()
        {
            this.SearchState = IxroVex.SimpleSearchState.NotStarted;
        }
    }
}
