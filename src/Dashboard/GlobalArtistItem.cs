/*
 * Artist tile that can be built from a plain name, a server Artist record or a local MoArtistInfo.
 * Every constructor sets the matching info and the name, then calls init, which makes the name the
 * title and marks the tile not selectable and not playable. downloadCover takes the server cover
 * URL when ServerInfo is set, and otherwise looks up the image by artist name. Both paths deliver
 * the result to onCoverDownloaded.
 */
using System.Windows.Media.Imaging;
using IxroVex.Utils;
using jData.media;
using ManagedInterfaces;

namespace Dashboard
{
    public class GlobalArtistItem : GlobalItem
    {
        public GlobalArtistItem(string artist, ETabButtonsSelection defaultTab)
        {
            Artist = artist;
            init(defaultTab);
        }

        public GlobalArtistItem(Artist artist, ETabButtonsSelection defaultTab)
        {
            ServerInfo = artist;
            // A null Artist argument throws here, because its artist field is read directly.
            Artist = artist.artist;
            init(defaultTab);
        }

        public GlobalArtistItem(MoArtistInfo artistInfo, ETabButtonsSelection defaultTab)
        {
            LocalInfo = artistInfo;
            Artist = artistInfo.Artist;
            init(defaultTab);
        }

        protected void init(ETabButtonsSelection defaultTab)
        {
            DefaultTab = defaultTab;
            DisplayTitle = Artist;
            IsSelectable = false;
            IsPlayable = false;
        }

        /// <summary>
        /// The setter is public, so IsServerArtist and the cover source can change after
        /// construction, even for an item built from local info.
        /// </summary>
        public Artist ServerInfo { get; set; }
        public MoArtistInfo LocalInfo { get; private set; }
        public string Artist { get; protected set; }
        public bool IsServerArtist => ServerInfo != null;
        public bool IsLocalArtist => LocalInfo != null;

        protected override void downloadCover()
        {
            if (ServerInfo != null)
            {
                // Only the Image value is read and not stored; the cover arrives through the
                // onCoverDownloaded callback.
                var stubForTheUnusedVariable = new CachedServerImage(ServerInfo.coverUrl, onCoverDownloaded).Image;
            }
            else
            {
                NewArtistBrowser.ArtistsDataProvider.InstanceUsedByAllOthersExceptMO
                    .getArtistImageAsynchronously(Artist, onCoverDownloaded);
            }
        }
    }

}
