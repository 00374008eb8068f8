using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace NewArtistBrowser
{
    /// <summary>
    /// Artist and genre data of the artist browser, read from the catalogue server and cached by
    /// name. The media organizer uses its own instance (with its own server resource), all other
    /// parts share InstanceUsedByAllOthersExceptMO. The genre list is shared by all instances and
    /// loaded once until ClearGenresAndSuperGenresList is called.
    /// </summary>
    public class ArtistsDataProvider
    {
        public static ArtistsDataProvider InstanceUsedByAllOthersExceptMO { get; } = new ArtistsDataProvider(null);

        private readonly Dictionary<string, ArtistData> artistsByName = new Dictionary<string, ArtistData>(StringComparer.OrdinalIgnoreCase);
        private readonly object cacheLock = new object();

        protected ArtistsDataProvider(string resource)
        {
            Resource = resource;
        }

        /// <summary>
        /// Server-side resource (session of the artist browser) the requests are made in; null for
        /// none.
        /// </summary>
        public string Resource { get; protected set; }

        #region artists
        /// <summary>
        /// Blocks while the server is asked. Never returns null: an artist that the catalogue does
        /// not know comes back with an empty ArtistUID and is not cached, so it is asked again
        /// later.
        /// </summary>
        public ArtistData getArtistDataByName_Synch(string artistName, string resource)
        {
            if (string.IsNullOrEmpty(artistName))
                return new ArtistData(artistName, string.Empty, null, 0);

            lock (cacheLock)
            {
                ArtistData cached;
                if (artistsByName.TryGetValue(artistName.Trim(), out cached))
                    return cached;
            }

            ArtistData result = null;
            try
            {
                var resultSet = ArtistBrowserAPI.getArtistsByNameData(artistName.Trim(), 1, resource ?? Resource, true);
                var artist = resultSet?.data?.FirstOrDefault();
                if (artist != null)
                    result = new ArtistData(artist);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "ArtistsDataProvider.getArtistDataByName_Synch(" + artistName + "): " + ex.Message);
            }

            if (result == null || !result.IsFound)
                return new ArtistData(artistName, string.Empty, null, 0);

            lock (cacheLock)
            {
                artistsByName[artistName.Trim()] = result;
            }
            return result;
        }

        /// <summary>
        /// Runs the lookup on a worker thread; onReceived is called on that thread.
        /// </summary>
        public void getArtistDataByName_Asynchronously(string artistName, Action<ArtistData> onReceived)
        {
            Task.Run(() =>
            {
                ArtistData data = getArtistDataByName_Synch(artistName, null);
                onReceived?.Invoke(data);
            });
        }

        /// <summary>
        /// Looks the artist up and loads its picture; onImageLoaded gets the image when an artist
        /// with a picture was found.
        /// </summary>
        public void getArtistImageAsynchronously(string artistName, Action<BitmapImage> onImageLoaded)
        {
            getArtistDataByName_Asynchronously(artistName, data =>
            {
                if (data != null && !string.IsNullOrEmpty(data.ImageUriString))
                    UIDispatcher.BeginInvoke(() => data.downloadArtistImage(onImageLoaded));
            });
        }

        /// <summary>
        /// Artists similar to the given one, most similar first. The similarity of each is its
        /// weight divided by the largest weight of the answer. An unknown artist gives an empty
        /// list.
        /// </summary>
        public List<SimilarArtist> getSimilarArtistsListSynch(string artistName, ArtistBrowserZoomLevel zoomLevel, int maxCount = 50)
        {
            var result = new List<SimilarArtist>();
            ArtistData artist = getArtistDataByName_Synch(artistName, null);
            if (!artist.IsFound)
                return result;

            var resultSet = ArtistBrowserAPI.getSimilarArtists(artist.ArtistUID, Resource, zoomLevel.ToString().ToLower(), maxCount);
            if (resultSet?.data == null)
                return result;

            var similar = resultSet.data
                .Where(a => a != null && !string.IsNullOrEmpty(a.artist) && !string.Equals(a.artist, artistName, StringComparison.OrdinalIgnoreCase))
                .GroupBy(a => a.artist, StringComparer.OrdinalIgnoreCase).Select(g => g.First())
                .Select(a => new ArtistData(a)).ToList();
            double maxWeight = similar.Count > 0 ? similar.Max(a => a.OriginalWeight) : 0;
            for (int i = 0; i < similar.Count; i++)
            {
                // Without weights the rank decides: the first gets 1, the last close to 0.
                double similarity = maxWeight > 0 ? similar[i].OriginalWeight / maxWeight : 1.0 - (double)i / similar.Count;
                result.Add(new SimilarArtist(similar[i], similarity));
            }
            return result.OrderByDescending(s => s.NormalizedSimilarity).ToList();
        }

        /// <summary>
        /// Tells the server which artists (with genre counts) the own collection holds, so the
        /// browser can start from them. ownArtists are start artists asked for afterwards; the
        /// task result is whether the upload was accepted.
        /// </summary>
        public Task<bool> UseOwnCollection(List<jData.media.ArtistGenreCount> artistGenreCounts, List<string> ownArtists)
        {
            return Task.Run(() =>
            {
                bool ok = ArtistBrowserAPI.useOwnCollection(artistGenreCounts, Resource);
                if (ok && ownArtists != null && ownArtists.Count > 0)
                    ArtistBrowserAPI.ownCollectionStartArtists(ownArtists, Resource, ownArtists.Count);
                return ok;
            });
        }
        #endregion

        #region genres
        private static List<GenreItem> allGenresAndSuperGenres = null;
        private static readonly object genresLock = new object();

        /// <summary>
        /// Genres and super genres as the server lists them, grouped by major genre (the server's
        /// order is kept inside each group). Loaded once; an unreachable server gives an empty
        /// list that is asked again next time.
        /// </summary>
        public static List<GenreItem> getAllGenresAndSuperGenres()
        {
            lock (genresLock)
            {
                if (allGenresAndSuperGenres != null)
                    return allGenresAndSuperGenres;

                List<GenreItem> list = new List<GenreItem>();
                try
                {
                    var resultSet = ArtistBrowserAPI.getAllGenres(null);
                    if (resultSet?.data != null)
                    {
                        var items = resultSet.data.Where(g => g != null && !string.IsNullOrEmpty(g.genre)).Select(g => new GenreItem(g)).ToList();
                        // Group by major genre, in the order each major genre first appears.
                        var majorOrder = items.Select(g => g.MajorGenre).Distinct().ToList();
                        list = items.OrderBy(g => majorOrder.IndexOf(g.MajorGenre)).ThenBy(g => g.IsSuperGenre ? 0 : 1).ToList();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "ArtistsDataProvider.getAllGenresAndSuperGenres: " + ex.Message);
                }

                if (list.Count > 0)
                    allGenresAndSuperGenres = list;
                return list;
            }
        }

        /// <summary>
        /// Every genre that can be chosen (super genres are genres too), sorted by name.
        /// </summary>
        public static List<GenreItem> getAllGenresList()
        {
            return getAllGenresAndSuperGenres().Where(g => !string.IsNullOrEmpty(g.GenreUID))
                .OrderBy(g => g.GenreDisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>
        /// Drops the loaded genre list (for example after a skin or language change), so the next
        /// request loads it again.
        /// </summary>
        public static void ClearGenresAndSuperGenresList()
        {
            lock (genresLock)
            {
                allGenresAndSuperGenres = null;
            }
        }
        #endregion
    }
}
