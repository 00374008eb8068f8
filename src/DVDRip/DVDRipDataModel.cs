/*
 * Holds the bindable state of a DVD ripping screen: which wizard pages are visible, the disc's
 * titles, audio and subtitle streams, the current selections and ripping progress. Callers report
 * the detected media through updateMediaType, which sets IsDvdPresent and IsProtectedDisc, and the
 * protected flag in turn picks which start page is visible. Changing the selected title or audio
 * stream calls back into the injected business logic, so that object and this model drive each
 * other. The Initialize methods reset titles, streams and progress by replacing the collection
 * instances, not emptying them.
 */
using SolneTor;
using ManagedInterfaces;
using System.Collections.ObjectModel;

namespace DVDRip
{

    public class DVDRipDataModel : BindableObject
    {
        /// <summary>
        /// Set once in the constructor; SelectedDvdTitle and SelectedAudioStream call into it on
        /// every change they accept.
        /// </summary>
        private IDVDRipBusinessLogic businessLogic;

        private bool isDvdPresent;
        private bool isProtectedDisc;

        private bool pageProtectedStartVisible;
        private bool pageProtectedPrepareRippingVisible;
        private bool pageProtectedRippingVisible;
        private bool pageProtectedFinalizeRippingVisible;

        private bool pageUnprotectedStartVisible;
        private bool pageUnprotectedRippingVisible;

        private bool pageDoneVisible;

        private DVDTitle selectedDvdTitle;
        private string selectedAudioStream;
        private string selectedSubtitleStream;

        private string dvdDuration;
        /// <summary>
        /// The Initialize methods replace these collections rather than clearing them, so views
        /// must rebind through the property change notification instead of keeping a reference to
        /// the instance created here.
        /// </summary>
        private ObservableCollection<string> audioStreams = new ObservableCollection<string>();
        private ObservableCollection<string> subtitleStreams = new ObservableCollection<string>();
        private ObservableCollection<DVDTitle> dvdTitles = new ObservableCollection<DVDTitle>();

        private int dvdRippingProgress;
        private int dvdRecordingProgress;
        private string dvdRippingProgressText;

        private bool playPreviewButtonEnabled;

        /// <summary>
        /// getDvdDisplayItem returns this same instance and updateMediaType changes it in place, so
        /// anyone holding it sees IsPlayable change.
        /// </summary>
        private DvdRipperDisplayItem dvdDisplayItem = new DvdRipperDisplayItem();

        public DVDRipDataModel(IDVDRipBusinessLogic businessLogic)
        {
            this.businessLogic = businessLogic;
        }

        public DvdRipperDisplayItem getDvdDisplayItem()
        {
            return this.dvdDisplayItem;
        }

        /// <summary>
        /// Both flags go through their setters so each raises its notification, and the protected
        /// flag selects the start page. IsPlayable is true only when isDvd is true and isProtected
        /// is false; a protected DVD or no DVD gives false.
        /// </summary>
        public void updateMediaType(bool isDvd, bool isProtected)
        {
            IsDvdPresent = isDvd;
            IsProtectedDisc = isProtected;

            this.dvdDisplayItem.IsPlayable = isDvd && !isProtected;
        }

        public bool IsDvdPresent
        {
            get
            {
                return isDvdPresent;
            }
            private set
            {
                isDvdPresent = value;
                Notify("IsDvdPresent");
            }
        }

        public bool IsProtectedDisc
        {
            get
            {
                return isProtectedDisc;
            }
            // There is no equality check, so every call re-applies both start-page flags and
            // notifies; afterwards exactly one of PageProtectedStartVisible and
            // PageUnprotectedStartVisible is true. The page flags are set before this property's
            // own notification, so listeners reacting to IsProtectedDisc already see the matching
            // page.
            private set
            {
                isProtectedDisc = value;
                PageProtectedStartVisible = isProtectedDisc;
                PageUnprotectedStartVisible = !isProtectedDisc;
                Notify("IsProtectedDisc");
            }
        }

        public bool PageProtectedStartVisible
        {
            get
            {
                return pageProtectedStartVisible;
            }
            // Unlike PageProtectedPrepareRippingVisible, this and the other page flags notify even
            // when the value is unchanged.
            set
            {
                pageProtectedStartVisible = value;
                Notify("PageProtectedStartVisible");
            }
        }

        public bool PageProtectedPrepareRippingVisible
        {
            get
            {
                return pageProtectedPrepareRippingVisible;
            }
            set
            {
                if (pageProtectedPrepareRippingVisible != value)
                {
                    pageProtectedPrepareRippingVisible = value;
                    Notify("PageProtectedPrepareRippingVisible");
                }
            }
        }

        public bool PageProtectedRippingVisible
        {
            get
            {
                return pageProtectedRippingVisible;
            }
            set
            {
                pageProtectedRippingVisible = value;
                Notify("PageProtectedRippingVisible");
            }
        }

        public bool PageProtectedFinalizeRippingVisible
        {
            get
            {
                return pageProtectedFinalizeRippingVisible;
            }
            set
            {
                pageProtectedFinalizeRippingVisible = value;
                Notify("PageProtectedFinalizeRippingVisible");
            }
        }

        public bool PageUnprotectedStartVisible
        {
            get
            {
                return pageUnprotectedStartVisible;
            }
            set
            {
                pageUnprotectedStartVisible = value;
                Notify("PageUnprotectedStartVisible");
            }
        }

        public bool PageUnprotectedRippingVisible
        {
            get
            {
                return pageUnprotectedRippingVisible;
            }
            set
            {
                pageUnprotectedRippingVisible = value;
                Notify("PageUnprotectedRippingVisible");
            }
        }

        public bool PageDoneVisible
        {
            get
            {
                return pageDoneVisible;
            }
            set
            {
                pageDoneVisible = value;
                Notify("PageDoneVisible");
            }
        }

        public DVDTitle SelectedDvdTitle
        {
            get
            {
                return selectedDvdTitle;
            }
            set
            {
                // Null is ignored, so this setter cannot clear the selection, and reassigning the
                // current title does nothing. The field is stored before the business logic
                // callback, so the callback and anything it reads through SelectedDvdTitle already
                // see the new title; the view is notified only after the callback returns.
                if (value != null && selectedDvdTitle != value)
                {                    
                    selectedDvdTitle = value;
                    businessLogic.OnSelectedDvdTitleChanged(SelectedDvdTitle.Title);
                    Notify("SelectedDvdTitle");
                }
            }
        }

        public string SelectedAudioStream
        {
            get
            {
                return selectedAudioStream;
            }
            set
            {
                // Strings compare by value, so re-selecting the same text raises no callback. On a
                // change, the business logic hears of it before bound listeners do.
                if (selectedAudioStream != value)
                {                    
                    selectedAudioStream = value;
                    businessLogic.OnSelectedAudioStreamChanged();
                    Notify("SelectedAudioStream");
                }
            }
        }

        public string SelectedSubtitleStream
        {
            get
            {
                return selectedSubtitleStream;
            }
            set
            {
                // Only notifies; unlike the audio stream, a subtitle change is not reported to the
                // business logic.
                if (selectedSubtitleStream != value)
                {
                    selectedSubtitleStream = value;
                    Notify(nameof(SelectedSubtitleStream));
                }
            }
        }

        public string DvdDuration
        {
            get
            {
                return dvdDuration;
            }
            set
            {
                dvdDuration = value;
                Notify("DvdDuration");
            }
        }

        public ObservableCollection<string> AudioStreams
        {
            get
            {
                return audioStreams;
            }
        }

        public ObservableCollection<string> SubtitleStreams
        {
            get
            {
                return subtitleStreams;
            }
        }

        public ObservableCollection<DVDTitle> DvdTitles
        {
            get
            {
                return dvdTitles;
            }
        }

        public int DvdRippingProgress
        {
            get
            {
                return dvdRippingProgress;
            }
            set
            {
                if (dvdRippingProgress != value)
                {
                    dvdRippingProgress = value;
                    // The text follows every change, for example 42 becomes "42%". Because this
                    // runs only when the number differs, setting the same number again leaves the
                    // text as it is.
                    DvdRippingProgressText = string.Format("{0}%", dvdRippingProgress);
                    Notify("DvdRippingProgress");
                }
            }
        }

        public int DvdRecordingProgress
        {
            get
            {
                return dvdRecordingProgress;
            }
            set
            {
                if (dvdRecordingProgress != value)
                {
                    dvdRecordingProgress = value;
                    Notify("DvdRecordingProgress");
                }
            }
        }

        public string DvdRippingProgressText
        {
            get
            {
                return dvdRippingProgressText;
            }
            set
            {
                if (DvdRippingProgressText != value)
                {
                    dvdRippingProgressText = value;
                    Notify("DvdRippingProgressText");
                }
            }
        }

        public bool PlayPreviewButtonEnabled
        {
            get
            {
                return playPreviewButtonEnabled;
            }
            set
            {
                if (playPreviewButtonEnabled != value)
                {
                    playPreviewButtonEnabled = value;
                    Notify("PlayPreviewButtonEnabled");
                }
            }
        }

        private string unprotectedRippingPageText = string.Empty;
        public string UnprotectedRippingPageText
        {
            get
            {
                return unprotectedRippingPageText;
            }
            set
            {
                if (unprotectedRippingPageText != value)
                {
                    unprotectedRippingPageText = value;
                    Notify("UnprotectedRippingPageText");
                }
            }
        }

        /// <summary>
        /// Starts enabled, while the other flags in this model start false.
        /// </summary>
        private bool unprotectedStopCopyButtonEnabled = true;
        public bool UnprotectedStopCopyButtonEnabled
        {
            get { return unprotectedStopCopyButtonEnabled; }
            set
            {
                if (unprotectedStopCopyButtonEnabled != value)
                {
                    unprotectedStopCopyButtonEnabled = value;
                    Notify("UnprotectedStopCopyButtonEnabled");
                }
            }
        }

        private string pageDoneText = string.Empty;
        public string PageDoneText
        {
            get { return pageDoneText; }
            set
            {
                if (pageDoneText != value)
                {
                    pageDoneText = value;
                    Notify("PageDoneText");
                }
            }
        }

        private string dvdRipStatus = string.Empty;
        public string DvdRipStatus
        {
            get
            {
                return dvdRipStatus;
            }
            set
            {
                if (dvdRipStatus != value)
                {
                    dvdRipStatus = value;
                    Notify("DvdRipStatus");
                }
            }
        }

        /// <summary>
        /// Appends to whichever collection is current; after InitializeAudioStreams, the new empty
        /// one receives the items.
        /// </summary>
        public void AddAudioStream(string language)
        {
            audioStreams.Add(language);
        }

        public void AddSubtitleStream(string language)
        {
            subtitleStreams.Add(language);
        }

        /// <summary>
        /// The explicit "0%" is needed because the progress setter only updates the text when the
        /// value changes: on a fresh model progress is already 0 and the text is null, so
        /// DvdRippingProgress = 0 alone would leave the text empty.
        /// </summary>
        public void Initialize()
        {
            InitializeDvdTitles();
            InitializeAudioStreams();
            InitializeSubtitleStreams();
            DvdRippingProgress = 0;
            DvdRecordingProgress = 0;
            DvdRippingProgressText = "0%";
        }

        public void InitializeDvdTitles()
        {
            // A new DVDTitle instance normally counts as a change, so SelectedDvdTitle forwards
            // its empty title to OnSelectedDvdTitleChanged before the title list is replaced and
            // "DvdTitles" notified.
            SelectedDvdTitle = new DVDTitle("", 0);
            dvdTitles = new ObservableCollection<DVDTitle>();
            Notify("DvdTitles");
        }

        public void InitializeAudioStreams()
        {
            // An empty string differs from any non-empty selection and from the initial null, so
            // this usually reaches OnSelectedAudioStreamChanged. The collection is then replaced,
            // and the "AudioStreams" notification makes bound lists pick up the new instance.
            SelectedAudioStream = "";
            audioStreams = new ObservableCollection<string>();
            Notify("AudioStreams");
        }

        public void InitializeSubtitleStreams()
        {
            // The selection is cleared before the new empty collection is swapped in, and the
            // "SubtitleStreams" notification announces the replacement.
            SelectedSubtitleStream = "";
            subtitleStreams = new ObservableCollection<string>();
            Notify("SubtitleStreams");
        }
    }
}
