using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// The music organizer (local media collection) as the other tabs use it: tab switching,
    /// dropping files, the tags menu, and queries on the collection.
    /// </summary>
    public interface IMusicOrganizerManaged
    {
        bool hasUnsavedTags();
        void setTab(ETabButtonsSelection tab);
        void onActiveTabStateChanged(ETabButtonsSelection tabSelection);
        ETypeOfMODraggedFiles_SecondDeviceActivated GetTypeOfDraggedFiles_SecondDeviceActivated(string[] dragFilePaths);
        void Drop_SecondDeviceActivated(string[] dragFilePaths, bool copyToSecondDevice);
        bool SecondDeviceIsEjected();
        void DropToMOTab(ETabButtonsSelection tab, string[] dragFilePaths);
        void LoadSkin();
        void setActiveDevice(char drive);
        bool scanMusicCollection(string installerMusicCollectionFolder);
        TagsMenuActionsState getTagsMenuActionsState(MoFunctionsLocation location);
        void onTagsMenuAction(TagsMenuActions action, object parameter = null);
        IEnumerable<string> getMusicCollectionGenresList();
        bool isArtistInMusicCollection(string artist);
        void selectArtistAlbumOrTrackInMusicCollection(string artist, string album, string track);
        List<string> getMusicArtists();

        /// <summary>
        /// The collection's artists whose name contains the filter.
        /// </summary>
        List<MoArtistInfo> getMusicArtistsInfo(string filter);

        List<MaeCategoryInfo> getMaeCategoriesInfo(string filter);

        /// <summary>
        /// The files matching the filter: music tracks, or with musicTracks false the movies and
        /// other entertainment files.
        /// </summary>
        List<MoFileInfo> getTracks(string filter, bool musicTracks);

        void markTracksAvailableInMO(IEnumerable<IArtistTrackInMO> tracks);

        /// <summary>
        /// The best local version of a track, or null when the collection has none.
        /// </summary>
        MoFileInfo getBestDuplicate(string artist, string title, bool isVideo);

        bool setReviewedFlag(string path, bool value);
        bool cutTrack(string path);
        bool setMovieTags(string uid, TagsViewModel tags);
        void getDuplicateFilesInfo(DuplicateFilesPathsInfo filePaths);
    }
}
