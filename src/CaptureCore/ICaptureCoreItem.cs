/*
 * Declares everything the rest of the program reads or sets on one recorded item, grouped into
 * identity and source, kind flags, names and files, progress, preview and recording feedback. It
 * extends INotifyPropertyChanged, so views can bind to its properties and follow changes.
 * Getter-only members can be read but not replaced through the interface, while collections and
 * dictionaries exposed that way can still be changed in place. A few members are methods or
 * delegate-valued properties through which callers hand in display data, thumbnails or frame-rate
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using ManagedInterfaces;

namespace CaptureCore
{
    /// <summary>
    /// One item the capture engine records (CaptureCoreItem): its identity, source, file, tags,
    /// progress and recording feedback.
    /// </summary>
    public interface ICaptureCoreItem : INotifyPropertyChanged
    {
        #region identity and source
        /// <summary>
        /// MetaWebId and ItemData4PPQ have only getters here, so code holding the interface can
        /// read them but not replace them.
        /// </summary>
        int MetaWebId { get; }
        int StreamingProcessId { get; set; }
        string SessionId { get; set; }
        string SessionName { get; set; }
        /// <summary>
        /// CreationTime is a double, while RecTime below is a DateTime; the two cannot be exchanged
        /// without conversion.
        /// </summary>
        double CreationTime { get; set; }
        SolneTor.TormeraItemData ItemData4PPQ { get; }

        /// <summary>Key under which the download queue stored the item's info (DownloadingItemsInfoResolver).</summary>
        string TormeraItemInfoKey { get; set; }
        /// <summary>Source key of the site the item comes from (the site hint source key).</summary>
        string SourceKey { get; set; }
        string PluginName { get; set; }
        /// <summary>The download queue skips the item.</summary>
        bool ToBeSkipped { get; set; }

        string SiteHintName { get; set; }
        string SiteHintSourceKey { get; set; }
        string Domain { get; set; }
        string DomainInfo { get; set; }
        string DownloadUrl { get; set; }
        string DownloadUrlExtraData { get; set; }
        bool UrlNeedsResolving { get; set; }
        bool PromptUserWhenUrlResolvingFails { get; set; }
        string AppName { get; set; }
        string AppMainProcessName { get; set; }
        string AppMainWindowTitle { get; set; }
        #endregion

        #region kind
        bool IsHardCaptured { get; }
        bool IsSoundcardCaptured { get; set; }
        bool IsScreenCaptured { get; set; }
        bool IsVideoHookingCaptured { get; set; }
        bool IsWebCaptured { get; set; }
        bool IsRadioRipVideo { get; }
        bool IsStreamRecordingContinuous { get; set; }
        bool IsAudiobook { get; set; }
        bool IsEncrypted { get; set; }
        bool IsVideo { get; set; }
        bool VideoHookingStreamDestroyed { get; set; }
        /// <summary>
        /// A delegate-typed property rather than an event: assigning it replaces the single stored
        /// callback instead of adding another.
        /// </summary>
        VideoHookingStreamDestroyed_PropertyChangedDelegate VideoHookingStreamDestroyed_PropertyChanged { get; set; }
        bool IsNoMoreAvailable { get; set; }
        bool IsHighlightedSoundcardCaptureAdvertisement { get; set; }
        bool IsHighlightedVideoCaptureAdvertisement { get; set; }
        #endregion

        #region names, tags, files
        string Name { get; set; }
        string Description { get; set; }
        bool HasUserDescription { get; set; }
        /// <summary>
        /// Tags has no setter, so callers change the tag values on the returned object instead of
        /// replacing it.
        /// </summary>
        ICaptureCoreItemTags Tags { get; }
        TagsSource TagsSource { get; set; }
        bool HasUserTags { get; set; }
        bool IsTagged { get; set; }
        bool HasAppliedSessionTags { get; set; }
        bool HasSplitCandidate { get; set; }
        bool IsEditMode { get; set; }
        MovieNameQuality MovieNameQuality { get; set; }
        bool AlreadySearchedMovieTags { get; set; }
        string FilePath { get; set; }
        string BackupFilePath { get; set; }
        string FileName { get; set; }
        string RRPartsFilePath { get; set; }
        string GetFilePathForJoining();
        #endregion

        #region progress
        DateTime RecTime { get; set; }
        /// <summary>
        /// Raw values such as DownloadTotalSize and TotalCompleted sit beside display strings such
        /// as SizeInfo and TotalCompletedInfo, and each has its own setter, so one can be changed
        /// without the other.
        /// </summary>
        long DownloadTotalSize { get; set; }
        double ComparableSizeInfo { get; set; }
        string SizeInfo { get; set; }
        long TotalCompleted { get; set; }
        string TotalCompletedInfo { get; set; }
        bool HasRecordedDuration { get; set; }
        long RecordedDuration { get; set; }
        string VideoFrameSize { get; set; }
        string FrameRateFps { get; set; }
        int VariancePercentage { get; set; }
        #endregion

        #region preview
        BitmapSource PreviewThumbnail { get; set; }
        BitmapSource PreviewLiveThumbnail { get; set; }
        string PreviewThumbnailFilePath { get; set; }
        /// <summary>
        /// A delegate-valued property like the one above; assigning replaces any earlier callback.
        /// </summary>
        ExtractPreviewThumbnailFromFileDelegate ExtractPreviewThumbnailFromFile { get; set; }
        bool IsVideoWindowValid { get; set; }
        void setItemDisplayData(SolneTor.ItemDisplayData item);
        void setItemDisplayPreview(BitmapSource image);
        #endregion

        #region recording feedback
        VideoCaptureStatus VideoCaptureStatus { get; set; }
        /// <summary>
        /// InstantVideoRecordingFeedback can be assigned, while VideoRecordingFeedback is read-only
        /// through this interface.
        /// </summary>
        IVideoRecordingFeedback InstantVideoRecordingFeedback { get; set; }
        IVideoRecordingFeedback VideoRecordingFeedback { get; }
        bool HasPerformanceIssue { get; set; }
        int SystemLoad { get; set; }
        bool HasEncodingError { get; set; }
        /// <summary>
        /// These collections have no setters; callers add to or clear the returned collection, and
        /// bound views see that through its own change events.
        /// </summary>
        ObservableCollection<double> SystemLoadValues { get; }
        ObservableCollection<double> VideoHookingFpsChanges { get; }
        ObservableCollection<double> VideoHookingBufferFillState { get; }
        /// <summary>
        /// DebugInfo can be replaced as a whole, while NewItemStats and FinishedItemStats are only
        /// reachable for in-place changes; a plain Dictionary raises no change events of its own.
        /// </summary>
        Dictionary<string, string> DebugInfo { get; set; }
        Dictionary<string, string> NewItemStats { get; }
        Dictionary<string, string> FinishedItemStats { get; }
        /// <summary>
        /// Has no setter here; the interface offers hideFrameRateDifferentThenInOptionsHint as the
        /// member for callers to act on this hint.
        /// </summary>
        bool ShowFrameRateDifferentThenInOptionsHint { get; }
        double ItemFrameRate { get; }
        double OptionsFrameRate { get; set; }
        void UpdateSystemLoad(VideoCaptureStatus status);
        /// <summary>
        /// The @ prefix only escapes the identifier; the parameter is named var.
        /// </summary>
        void onVideoHookingFpsChanges(double @var, double frameRate, double optionsFrameRate);
        void hideFrameRateDifferentThenInOptionsHint();
        void Reset();
        #endregion
    }
}
