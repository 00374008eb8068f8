using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.Favorites;
using IxroVex.MM;
using IxroVex.Wishes;
using ManagedInterfaces;
using MediaManager;
using MediaManager.Model;
using SearchPlugins;
using Wishlist;

namespace SearchMusic
{
    /// <summary>
    /// The component of the music search, the wishlists and the media organizer. It creates the
    /// media manager on the media database (MMHolder.MoManager), the search business logic with
    /// its data model (WishesAndSearchBusinessLogicBase.Instance, joined to the Music area), the
    /// wishes tab logic fed by the server's wishlist events, and the music organizer component
    /// (MoTabHolder.MusicOrganizerManaged); at start it loads the wishlists, the favourite lists
    /// and the Music Universe data.
    /// </summary>
    public class SearchTormeraComponent : ITormeraComponent
    {
        private MediaDatabase.MediaDatabase mediaDatabase;
        private MediaManagerImplementation mediaManager;
        private MusicOrganizerManaged musicOrganizer;
        private WishesAndSearchBusinessLogicBase searchBusinessLogic;
        private WishesBusinessLogic wishesBusinessLogic;
        private readonly SearchPluginManager pluginManager;

        public SearchTormeraComponent()
            : this(SearchPluginManager.Instance, new MediaDatabase.MediaDatabase())
        {
        }

        public SearchTormeraComponent(SearchPluginManager pluginManager, MediaDatabase.MediaDatabase mediaDatabase)
        {
            this.pluginManager = pluginManager;
            this.mediaDatabase = mediaDatabase;
        }

        public MediaManagerImplementation MediaManager { get { return mediaManager; } }
        public MusicOrganizerManaged MusicOrganizer { get { return musicOrganizer; } }

        void ITormeraComponent.initializeComponent(ITormeraSettings tormeraSettings)
        {
            mediaManager = new MediaManagerImplementation(mediaDatabase);
            MMHolder.MoManager = mediaManager;
            musicOrganizer = new MusicOrganizerManaged(mediaManager);
            wishesBusinessLogic = new WishesBusinessLogic();
        }

        void ITormeraComponent.getInterfaces(InterfacesCollector collector)
        {
            collector.addInterface<IMediaManager>(mediaManager);
            collector.addInterface<IMusicOrganizerManaged>(musicOrganizer);
        }

        bool ITormeraComponent.initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            // Finished recordings and downloads of the post-processing queue go into the media database.
            var queue = tormeraInterfaces?.getPostProcessing() as PostProcessing.PostProcessingQueue;
            if (queue != null && queue.TakeIntoMediaOrganizer == null)
                queue.TakeIntoMediaOrganizer = takeIntoMediaOrganizer;

            createSearchBusinessLogic(tormeraInterfaces);

            wishesBusinessLogic.Initialize();

            musicOrganizer.Start(tormeraInterfaces);

            return true;
        }

        /// <summary>
        /// The search business logic with its data model, joined to the Music area. (It holds WPF
        /// types, so this is a method of its own.)
        /// </summary>
        private void createSearchBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            var dataModel = new SearchMusicDataModel();
            searchBusinessLogic = new WishesAndSearchBusinessLogicBase(tormeraInterfaces, dataModel, pluginManager);
            Music.MusicBusinessLogic.Instance.DataModel.SearchDataModel = dataModel;
        }

        /// <summary>
        /// Adds the finished file with its tags to the media database and returns its id there.
        /// </summary>
        private string takeIntoMediaOrganizer(SolneTor.TormeraItemData item)
        {
            var tags = item.fileTagsData;
            return mediaDatabase.AddFile(new MediaFile
            {
                Artist = tags.artist,
                Title = string.IsNullOrEmpty(tags.FILETAGSDATA_pureTitle) ? Path.GetFileNameWithoutExtension(item.currentFilePath) : tags.FILETAGSDATA_pureTitle,
                Album = tags.album,
                Genre = tags.genre,
                IsVideo = MediaDatabase.MediaDatabase.VideoExtensions.Contains(Path.GetExtension(item.currentFilePath).ToLowerInvariant()),
                FileInfo = new RealFileInfo(item.currentFilePath),
            }).TormeraId;
        }

        public async Task startUp()
        {
            // The media database holds the own collection: the media files of the PC's music folder.
            string musicFolder = mediaManager.DeviceManager.PcDevice?.RootPath;
            if (!string.IsNullOrEmpty(musicFolder) && Directory.Exists(musicFolder))
            {
                _ = Task.Run(() => mediaDatabase.AddFolder(musicFolder, true)).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        Logger.Instance().WriteLog(LogLevels.Error, "SearchTormeraComponent: music folder scan failed: " + t.Exception?.GetBaseException().Message);
                });
            }

            var dataFile = searchBusinessLogic.SearchDataModel.MusicUniverseDataModel.DebugDataModel.DataFilePath;
            if (File.Exists(dataFile))
                searchBusinessLogic.SearchDataModel.MusicUniverseDataModel.LoadDataFile(dataFile, true);

            try
            {
                await wishesBusinessLogic.LoadAsync();
                await FavoritesBusinessLogic.Instance.RefreshAsync();
                // The favourite lists go into the Music search box's dropdown, now and whenever they change.
                await UIDispatcher.BeginInvoke(() =>
                {
                    FavoritesDataModel.Instance.AllFavLists.CollectionChanged += (s, e) => Music.MusicBusinessLogic.Instance.UpdateDropdownItems();
                    Music.MusicBusinessLogic.Instance.UpdateDropdownItems();
                });
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "SearchTormeraComponent.startUp: " + ex.Message);
            }
        }

        void ITormeraComponent.onNotificationFromKernel(ETormeraNotifications notification)
        {
            switch (notification)
            {
                case ETormeraNotifications.TormeraSessionChanged:
                case ETormeraNotifications.InternetReconnected:
                    // A new session (or the server back) means the lists have to be read again.
                    wishesBusinessLogic?.LoadAsync();
                    FavoritesBusinessLogic.Instance.RefreshAsync();
                    break;
                case ETormeraNotifications.TormeraClosing:
                    searchBusinessLogic?.StopSearch(false);
                    break;
            }
        }

        void ITormeraComponent.uninitializeComponent()
        {
            if (searchBusinessLogic != null)
            {
                searchBusinessLogic.CleanUpSearchMusicBusinessLogic();
                searchBusinessLogic.OnStopBeforeClosing();
            }
            wishesBusinessLogic?.Uninitialize();
            musicOrganizer?.Stop();
            (mediaManager?.UsbMediaDetector as IDisposable)?.Dispose();
        }

        IComponentThreadSafeOperations ITormeraComponent.getComponentThreadSafeOperations()
        {
            return null;
        }
    }
}
