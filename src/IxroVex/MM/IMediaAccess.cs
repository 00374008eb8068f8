/*
 * Defines the media manager surface as a set of interfaces. IMediaManager is the root: it hands
 * out the read-only IDataProvider, the per-tab business logic objects, the IMusicOrganizer for
 * actions on files and the IDeviceManager, and turns search results into MediaFile entries.
 * Readers listen to DataChanged, device lists raise DevicesChanged, and int session ids flow from
 * StartTormeraSession to EndTormeraSession and GetSessionFiles.
 */
using System;
using System.Collections.Generic;
using MediaManager.Model;
using MediaManager.TabMusic;
using MediaManager.ViewModel;
using SearchMusic;
using ManagedInterfaces;

namespace IxroVex.MM
{
    /// <summary>
    /// Unknown is the last value, not zero, so a zeroed field reads as Mp3.
    /// </summary>
    public enum AcStreamTypes
    {
        Mp3,
        Aac,
        Wav,
        Unknown
    }

    //The read-only part of the MM. Provides a readonly view on the data.
    public interface IDataProvider
    {
        event EventHandler DataChanged;

        IEnumerable<MediaFile> MediaFiles { get; }

        IEnumerable<MediaFileVm> MediaFileVms { get; }
        IEnumerable<GenreVm> Genres { get; }
        IEnumerable<ArtistVm> Artists { get; }
        IEnumerable<AlbumVm> Albums { get; }

        MediaFile GetFile(string tormeraId);
        /// <summary>
        /// Overloads differ in matching: one free filter string versus an artist plus pure title
        /// pair.
        /// </summary>
        IEnumerable<MediaFile>GetFiles(string filter);
        IEnumerable<MediaFile> GetFiles(string artist, string pureTitle);
        /// <summary>
        /// Takes an int session id, the same type StartTormeraSession returns.
        /// </summary>
        IEnumerable<MediaFile> GetSessionFiles(int sessionId);

        IEnumerable<CategoryVm> GetCategories(string filter);

        string GetMostUsedGenre(string artist);

        EntityVm GetVm(EntityBase entity);
    }

    public interface IDeviceManager
    {
        event EventHandler DevicesChanged;

        /// <summary>
        /// Devices in fixed roles; EnabledDevices lists the enabled set separately.
        /// </summary>
        Device PcDevice { get; }
        Device PrimaryDevice { get; }
        Device SearchResultsDevice { get; }

        IEnumerable<Device> EnabledDevices { get; }
    }

    /// <summary>
    /// Extends the music child business logic with navigation to an artist or track, view
    /// switching, and history items built from a search proposal.
    /// </summary>
    public interface IMusicTabBusinessLogic : Music.IMusicChildBusinessLogic
    {
        void BrowseToArtist(String artist);
        void BrowseToTrack(MediaFileVm track);
        void ChangeView(ViewDisplayTypes viewtype);
        Music.HistoryItem CreateHistoryItem(BelsaTra.ArtistBrowser.SearchProposalItem mainItemSelection);
    }

    public interface IMaeTabBusinessLogic
    {
        void BrowseToCategory(CategoryVm category);
        void BrowseToFile(MediaFileVm file);
    }

    /// <summary>
    /// Has no members; IMediaManager still exposes it alongside the other tab logic objects.
    /// </summary>
    public interface IFileBrowserTabBusinessLogic
    {
    }

    /// <summary>
    /// Each add or insert has one overload for MediaFile items and one for search results; the
    /// search-result AddToPlaylist addresses its playlist by uid string.
    /// </summary>
    public interface IPlaylistsTabBusinessLogic
    {
        string CreateNewPlaylist(string name = null);
        void AddToPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> files);
        void AddToPlaylist(String playlistUid, IEnumerable<SearchResultData> searchResults);
        /// <summary>
        /// anchor is the entry to insert next to, and before picks the side.
        /// </summary>
        void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> files, PlaylistEntry anchor, bool before);
        void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<SearchResultData> searchResults, PlaylistEntry anchor, bool before);
        void SetMpFilter(string filterInfo);
        void RemoveFromPlaylist(UserPlaylist userPlaylist, IEnumerable<PlaylistEntry> entries);
    }

    /// <summary>
    /// Duplicates are matched by artist, title and whether the file is video; GetBestDuplicate
    /// returns a single MediaFile for the same key.
    /// </summary>
    public interface IMusicOrganizer
    {
        bool IsAnywhereEnabled { get; }
        void CutTrack(MediaFile file);
        List<MediaFile> GetDuplicates(string artist, string title, bool isVideo);
        MediaFile GetBestDuplicate(string artist, string title, bool isVideo);
        bool SetReviewed(MediaFile file, bool isReviewed);
        bool Play(MediaFile file);
        void SaveTagsFromCapture(MediaFile mediaFile, SolneTor.TagsInformation tags);
        void DeleteFiles(IEnumerable<FileBase> files, bool createBgJob = false, bool silent = false);
        /// <summary>
        /// Returns the int id that EndTormeraSession later takes.
        /// </summary>
        int StartTormeraSession(SolneTor.SourceType source, string sessionName);
        void EndTormeraSession(int sessionId);
    }

    public interface IMediaManager
    {
        IDataProvider DataProvider { get; }

        IMusicTabBusinessLogic MusicTabBusinessLogic { get; }
        IMaeTabBusinessLogic MaeTabBusinessLogic { get; }
        IFileBrowserTabBusinessLogic FileBrowserTabBusinessLogic { get; }
        IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic { get; }

        IMusicOrganizer MusicOrganizer { get; }
        IDeviceManager DeviceManager { get; }

        IMediaDetector UsbMediaDetector { get; }

        /// <summary>
        /// Takes search results and returns MediaFile entries as an array; interpretAsAudio flags
        /// whether they count as audio.
        /// </summary>
        MediaFile[] AddSearchResults(IEnumerable<SearchResultData> searchResults, bool interpretAsAudio);
    }
}
