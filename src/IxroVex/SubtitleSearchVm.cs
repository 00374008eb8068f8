/*
 * Backs a subtitle dialog for one media file. It lists the subtitles already attached, runs a
 * search through the OnSearchStarted, OnSearching and OnSearchFinished overrides, and lets the
 * user download, remove or mark a default. Existing subtitles are gathered off the UI thread from
 * the stored XML, the video's embedded streams and matching .srt files, then added on the
 * dispatcher. Results fill NewSubtitles, whose view shows only the languages in SelectedLanguages.
 * Edits set IsModified and stay in memory until SaveSubtitlesToFile serializes them into
 * Video.Subtitles.
 */
namespace IxroVex
{
    using GalaSoft.MvvmLight;
    using GlobalPlayer;
    using ManagedInterfaces;
    using MediaManager.Model;
    using MediaManager.Utils;
    using MOP;
    using BelsaTra.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    public class SubtitleSearchVm : MovieSearcherViewModelBase
    {
        /// <summary>
        /// One token source shared by every instance; starting a decode cancels the previous
        /// decode. Each download uses its own 4-second source and leaves this one untouched.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource;
        private SubtitleItem selectedSubtitle;
        private string languageFilter;

        public override string Name => "SubtitleSearch";
        public ObservableCollection<SubtitleItem> ExistingSubtitles { get; } = new ObservableCollection<SubtitleItem>();
        public ObservableCollection<SubtitleItem> NewSubtitles { get; } = new ObservableCollection<SubtitleItem>();
        public ObservableCollection<LanguageItem> Languages { get; } = new ObservableCollection<LanguageItem>();
        public ObservableCollection<System.Globalization.CultureInfo> SelectedLanguages { get; } = new ObservableCollection<System.Globalization.CultureInfo>();

        public SubtitleSearchVm(MediaFile file)
        {
            this.MediaFile = file;

            // TV episodes are searched by series name, which this code takes from Artist, plus
            // season and episode; other media are searched by Title.
            bool isTvSeries = file.MediaType == MediaTypes.TVSeries;
            SearchInput.Title = isTvSeries ? file.Artist : file.Title;
            SearchInput.IsTVSeries = isTvSeries;
            SearchInput.SeasonNr = file.Video.TvSeasonNumber;
            SearchInput.EpisodeNr = file.Video.TvEpisodeNumber;

            // The scan reads the disk and probes the video, so it runs on the thread pool, and its
            // collection changes go through the UI dispatcher. The task is not awaited, so
            // ExistingSubtitles starts empty and fills in later.
            _ = Task.Run(() =>
            {
                List<SubtitleFile> subtitles = GetAllSubtitles(file);
                UIDispatcher.BeginInvoke(new Action(() => subtitles.ForEach(s => ExistingSubtitles.Add(new SubtitleItem(s)))));
            });

            DownloadCommand = CmfCommandFactory.CreateArrayCommand<SubtitleItem>(this.OnDownloadSubtitle);
            RemoveCommand = CmfCommandFactory.CreateArrayCommand<SubtitleItem>(this.OnRemoveSubtitle);
            SetDefaultCommand = new RelayCommand<SubtitleItem>(this.OnSetDefault);

            // The view filters NewSubtitles through Pass. Any change to SelectedLanguages
            // refreshes the view through DelayHelper rather than inside the CollectionChanged
            // handler.
            this.NewSubtitlesView = new ListCollectionView(NewSubtitles) { Filter = o => Pass(o as SubtitleItem) };
            SelectedLanguages.CollectionChanged += (s, e) => DelayHelper.Delay(20, NewSubtitlesView.Refresh);
        }

        public MediaFile MediaFile { get; }
        public bool IsModified { get; set; }
        public ListCollectionView NewSubtitlesView { get; }

        public SubtitleItem SelectedSubtitle
        {
            get => selectedSubtitle;
            set
            {
                // This acts only when the selection changes to a non-null item. Selecting a search
                // result starts its download with synchronization off; OnDownloadSubtitle is what
                // sets that flag.
                if (SetAndNotify(ref selectedSubtitle, value, nameof(SelectedSubtitle)) && value != null)
                {
                    value.StartDownloading(false);

                    // Only one embedded stream decodes at a time across all instances, because
                    // selecting another undecoded stream cancels the running decode first.
                    if (value.SubtitleFile?.SubtitleType == SubtitleFile.SubtitleTypes.EmbeddedNotDecoded)
                    {
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource = new CancellationTokenSource();
                        value.StartDecoding(cancellationTokenSource.Token);
                    }
                }
            }
        }
        public string LanguageFilter
        {
            get => languageFilter;
            set => SetAndNotify(ref languageFilter, value, nameof(LanguageFilter));
        }

        /// <summary>
        /// An empty selection shows every result. Otherwise a result passes only when its culture
        /// is selected, so results with no resolvable language are hidden.
        /// </summary>
        private bool Pass(SubtitleItem subtitle) => SelectedLanguages.Count == 0 || SelectedLanguages.Contains(subtitle.Language);

        /// <summary>
        /// Rebuilds the language list after each search and clears SelectedLanguages, which resets
        /// the filter. Results are grouped by culture with null dropped, counted and sorted by
        /// two-letter code, and then preferred cultures are moved to the front in priority order.
        /// </summary>
        private void LoadLanguagesFromFoundSubtitles()
        {
            this.SelectedLanguages.Clear();
            var subtitlesLanguages = NewSubtitles.GroupBy(s => s.Language)
                .Where(g => g.Key != null)
                .OrderBy(g => g.Key.TwoLetterISOLanguageName)
                .Select(g => new LanguageItem(g.Key) { Count = g.Count() })
                .ToList();

            //Prioritize current language on the top
            List<System.Globalization.CultureInfo> topLanguages = IxroVex.Utils.LanguageHelper.PreferredLanguages.ToList();
            topLanguages.Add(IxroVex.Utils.LanguageHelper.SystemNeutralCulture);
            topLanguages.Add(System.Globalization.CultureInfo.InstalledUICulture);
            topLanguages.Add(IxroVex.Utils.LanguageHelper.TormeraNeutralCulture);
            topLanguages.Add(System.Globalization.CultureInfo.CurrentUICulture); 
            int currentPos = 0;
            // Each preferred culture found among the results moves to the next front slot. For
            // example, sorted [de, en, fr] with preferences [fr, en] becomes [fr, de, en] and then
            // [fr, en, de]. Without Distinct, a repeated culture would be moved again to a later
            // slot, dropping it behind languages of lower priority.
            foreach (var topLanguage in topLanguages.Distinct().ToList())
            {
                var lang = subtitlesLanguages.FirstOrDefault(l => l.Language == topLanguage);
                if(lang != null)
                {
                    subtitlesLanguages.Remove(lang);
                    subtitlesLanguages.Insert(currentPos++, lang);
                }
            }

            this.Languages.Clear();
            subtitlesLanguages.ForEach(this.Languages.Add);

            this.LanguageFilter = null;
        }

        public ICommand DownloadCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand SetDefaultCommand { get; }

        /// <summary>
        /// The item is marked for synchronization and listed at once, while its download may still
        /// be running. Until the download finishes it has no SubtitleFile, and SaveSubtitlesToFile
        /// skips it.
        /// </summary>
        private void OnDownloadSubtitle(SubtitleItem subtitle)
        {
            this.IsModified = true;

            subtitle.StartDownloading(true);
            this.ExistingSubtitles.Add(subtitle);
        }
        private void OnRemoveSubtitle(SubtitleItem subtitle)
        {
            this.IsModified = true;
            this.ExistingSubtitles.Remove(subtitle);
        }
        /// <summary>
        /// Items still lacking a SubtitleFile are skipped. If the chosen item has none, no default
        /// remains, since all the others were cleared first.
        /// </summary>
        private void OnSetDefault(SubtitleItem subtitle)
        {
            this.IsModified = true;
            this.ExistingSubtitles.Where(s => s.SubtitleFile != null).ForEach(s => s.SubtitleFile.IsDefault = false);
            if (subtitle.SubtitleFile != null)
                subtitle.SubtitleFile.IsDefault = true;
        }

        protected override void OnSearchStarted()
        {
            NewSubtitles.Clear();
        }

        protected override object OnSearching()
        {
            var searcher = TormeraKernelBase.Features.createSubtitlesAutotagger();
            return searcher.Search(this.SearchInput, 500);
        }

        protected override void OnSearchFinished(object result)
        {
            // Any other result, null included, adds nothing and leaves the language list as it
            // was.
            if (!(result is List<SubtitleSearchResult> results))
                return;

            // Ids number the results from 1 in the order the search returned them.
            int id = 1;
            results.ForEach(s => NewSubtitles.Add(new SubtitleItem(this.MediaFile, s, id++)));
            LoadLanguagesFromFoundSubtitles();
        }

        /// <summary>
        /// This stores the list rather than writing to disk. Only items with a SubtitleFile are
        /// serialized into Video.Subtitles, so results whose download failed or is still running
        /// are dropped.
        /// </summary>
        public void SaveSubtitlesToFile()
        {
            var subtitles = this.ExistingSubtitles.Select(f => f.SubtitleFile).NotNull().ToList();
            MediaFile.Video.Subtitles = BelsaTra.Utils.XmlSerializerHelper.SerializeAsText(subtitles);
        }

        /// <summary>
        /// Stored entries win over new finds. An embedded stream is added only if no embedded entry
        /// has its index, and an .srt file only if no local-file entry has its path, compared
        /// case-insensitively. On any exception the method logs and returns whatever was gathered
        /// so far, and each returned entry gets its MediaFile set.
        /// </summary>
        public static List<SubtitleFile> GetAllSubtitles(MediaFile mediaFile)
        {
            var subtitles = new List<SubtitleFile>();

            try
            {
                //Load already defined subtitle files
                subtitles.AddRange(XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(mediaFile.Video.Subtitles));

                var isModified = false;
                var path = mediaFile.Path;
                if (File.Exists(path))
                {
                    //Add embedded subtitles
                    foreach (var embeddedSubtitle in IxroVex.VideoEditor.FFMpegHelper.GetSubtitles(path))
                    {
                        if (!subtitles.Any(s => s.EmbeddedIndex == embeddedSubtitle.EmbeddedIndex && (s.SubtitleType == SubtitleFile.SubtitleTypes.EmbeddedDecoded || s.SubtitleType == SubtitleFile.SubtitleTypes.EmbeddedNotDecoded)))
                        {
                            isModified = true;
                            subtitles.Add(embeddedSubtitle);
                        }
                    }

                    //Add existing SRT files (matching with the name pattern)
                    var filePathWithoutExtension = Path.ChangeExtension(path, "");
                    // ChangeExtension with an empty string keeps the dot, so for C:\v\movie.mkv
                    // the prefix is C:\v\movie. and both movie.srt and movie.en.srt match, while
                    // movie2.srt does not. The prefix test is case-sensitive; the extension test
                    // is not.
                    var srtFiles = Directory.GetFiles(Path.GetDirectoryName(path)).Where(f => f.StartsWith(filePathWithoutExtension) && Path.GetExtension(f).Equals(".srt", StringComparison.OrdinalIgnoreCase)).ToList();
                    foreach (var file in srtFiles)
                    {
                        if (!subtitles.Any(s => s.SubtitleType == SubtitleFile.SubtitleTypes.LocalFile && string.Equals(s.FilePath, file, StringComparison.OrdinalIgnoreCase)))
                        {
                            isModified = true;
                            subtitles.Add(new SubtitleFile() { Name = Path.GetFileNameWithoutExtension(file), FilePath = file, SubtitleType = SubtitleFile.SubtitleTypes.LocalFile, Text = File.ReadAllText(file) });
                        }
                    }
                }

                //Save if modified
                if (isModified)
                {
                    // The stored text is rewritten only when the scan found something new.
                    mediaFile.Video.Subtitles = BelsaTra.Utils.XmlSerializerHelper.SerializeAsText(subtitles);
                }
            }
            catch (Exception ex)
            {
                logger.Error("SubtitleSearchVm.GetAllSubtitles", ex);
            }

            subtitles.ForEach(s => s.MediaFile = mediaFile);
            return subtitles;
        }

        /// <summary>
        /// Wraps either a search result, which gains a SubtitleFile once downloaded, or a subtitle
        /// already attached. Language and Title prefer the search result and fall back to the file.
        /// </summary>
        public class SubtitleItem : BindableObject
        {
            private bool isDownloading;
            private bool hasError;
            private bool toBeSynchronizedPending;
            private Task<SubtitleDownloadResult> downloadingTask;

            public SubtitleItem(MediaFile mediaFile, SubtitleSearchResult searchResult, int id)
            {
                this.MediaFile = mediaFile;
                this.SearchResult = searchResult;
                this.SearchResultId = id;
            }
            public SubtitleItem(SubtitleFile subtitleFile)
            {
                this.SubtitleFile = subtitleFile;
            }

            public MediaFile MediaFile { get; }
            public SubtitleSearchResult SearchResult { get; }
            public SubtitleDownloadResult DownloadResult { get; private set; }
            public SubtitleFile SubtitleFile { get; private set; }
            public int SearchResultId { get; }
            public System.Globalization.CultureInfo Language => IxroVex.Utils.LanguageHelper.GetCulture(this.SearchResult?.Language) ?? IxroVex.Utils.LanguageHelper.GetCulture(this.SubtitleFile?.Language);
            public string Title => this.SearchResult?.Title ?? this.SubtitleFile?.Name;
            public bool IsDownloading
            {
                get => isDownloading;
                set => SetAndNotify(ref isDownloading, value, nameof(IsDownloading));
            }
            public bool HasError
            {
                get => hasError;
                set => SetAndNotify(ref hasError, value, nameof(HasError));
            }

            /// <summary>
            /// For an item that already has a file, this only ORs in the sync flag. A call made
            /// while the download runs records the flag in toBeSynchronizedPending, which the new
            /// file picks up. A call after a timeout or error starts a fresh download, since
            /// DownloadResult is still null.
            /// </summary>
            public async void StartDownloading(bool toBeSynchronized)
            {
                if (this.SubtitleFile != null)
                {
                    this.SubtitleFile.ToBeSynchronized = this.SubtitleFile.ToBeSynchronized || toBeSynchronized;
                    return;
                }

                if (isDownloading || DownloadResult != null)
                {
                    toBeSynchronizedPending = toBeSynchronizedPending || toBeSynchronized;
                    return;
                }

                this.IsDownloading = true;

                var subtitleResult = this.SearchResult;
                try
                {
                    logger.Info($"Download started for subtitle {subtitleResult.Title} ({subtitleResult.Language}) from '{subtitleResult.PageUrl}'");
                    // Gives the download 4 seconds through a source of its own, so a running
                    // decode keeps the shared one.
                    var downloadTimeoutSource = new CancellationTokenSource(4000);

                    // Polls the download's source every 10 ms and finishes once it is cancelled, so
                    // WhenAny below returns after at most about 4 seconds even if the download
                    // call never returns.
                    var dt = Task.Run(async () =>
                    {
                        while (true)
                        {
                            if (downloadTimeoutSource.IsCancellationRequested)
                                return;

                            await Task.Delay(10);
                        }
                    });

                    // The token only stops the work from starting once the 4 seconds are up. A
                    // download that is already running is not interrupted and keeps going if the
                    // timeout wins.
                    this.downloadingTask = Task.Run(() =>
                    {
                        var searcher = TormeraKernelBase.Features.createSubtitlesAutotagger();
                        return searcher.Download(subtitleResult);
                    }, downloadTimeoutSource.Token);

                    await Task.WhenAny(dt, this.downloadingTask);

                    // IsCompleted is also true for a faulted or cancelled task. Reading Result
                    // then throws, and the catch turns that into HasError. A download still
                    // running at the timeout takes the else branch.
                    if (this.downloadingTask.IsCompleted)
                    {
                        this.DownloadResult = this.downloadingTask.Result;
                        this.SubtitleFile = new SubtitleFile()
                        {
                            MediaFile = this.MediaFile,
                            Language = subtitleResult.Language,
                            Name = subtitleResult.Title,
                            ToBeSynchronized = toBeSynchronized || toBeSynchronizedPending,
                            SubtitleType = SubtitleFile.SubtitleTypes.Downloaded
                        };

                        SubtitleFile.FilePath = SubtitleFile.GetSubtitlePath(MediaFile.Path, false);
                        // Picks a free name. If the path from GetSubtitlePath exists, the same
                        // path without its extension gets _2.srt, then _3.srt and so on, so
                        // File.Copy, which does not overwrite, meets no existing file.
                        for (int n = 2; File.Exists(SubtitleFile.FilePath); n++) SubtitleFile.FilePath = Path.ChangeExtension(SubtitleFile.GetSubtitlePath(MediaFile.Path, false), null) + "_" + n + ".srt";
                        File.Copy(this.DownloadResult.FilePath, SubtitleFile.FilePath);
                        SubtitleFile.Text = MediaPlayerNET.Instance.GetFileTextWithEncoding(SubtitleFile.FilePath);
                    }
                    else
                    {
                        logger.Error("Cannot download subtitle (unknown error)");
                        this.HasError = true;
                    }
                }
                catch (Exception ex)
                {
                    this.HasError = true;
                    logger.Error("SubtitleSearchVm.SubtitleItem.DownloadAsync:\n" + MediaManager.Utils.ExceptionHelper.GetExceptionMessage(ex, true));
                }

                // Reached on success, timeout and error alike. DownloadResult and SubtitleFile
                // have private setters that send no notification, so bindings are told here.
                this.IsDownloading = false;
                this.Notify(nameof(this.DownloadResult));
                this.Notify(nameof(this.SubtitleFile));
            }
            /// <summary>
            /// Loads the stream with decodeWholeFile set to false and reuses IsDownloading as the
            /// busy flag. The token comes from the shared source, so selecting another undecoded
            /// stream cancels this load.
            /// </summary>
            public async void StartDecoding(CancellationToken cancellationToken)
            {
                if(this.SubtitleFile?.SubtitleType == SubtitleFile.SubtitleTypes.EmbeddedNotDecoded)
                {
                    this.IsDownloading = true;
                    await this.SubtitleFile.LoadAsync(cancellationToken, decodeWholeFile: false);
                    this.IsDownloading = false;
                }
            }
        }

        /// <summary>
        /// One entry in the language list, where Count holds how many search results share the
        /// culture.
        /// </summary>
        public class LanguageItem
        {
            public LanguageItem(System.Globalization.CultureInfo language)
            {
                this.Language = language;
            }

            public System.Globalization.CultureInfo Language { get; }
            public int Count { get; set; }
        }
    }
}
