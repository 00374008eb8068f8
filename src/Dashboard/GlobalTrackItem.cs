/*
 * Presents one track on the dashboard, built either from a server Track or from a local
 * MoFileInfo. Exactly one of JDataTrack and OwnTrack is set, and IsServerItem tells which. Both
 * constructors fill artist, album and title, then derive the display title and an m:ss duration
 * text; they differ in selectability and default tab. The cover comes from the server URL or the
 * local cover file, and display data is either created here for local tracks or attached from
 * outside.
 */
using IxroVex;
using IxroVex.Utils;
using SolneTor;
using GlobalPlayer;
using jData.media;
using ManagedInterfaces;
using BelsaTra.Utils;


namespace Dashboard
{
    public class GlobalTrackItem : GlobalItem
    {
        public GlobalTrackItem(Track track, bool anyArtist, ETabButtonsSelection defaultTab)
        {
            DefaultTab = defaultTab;

            JDataTrack = track;
            OwnTrack = null;
            IsAnyArtist = anyArtist;

            Artist = track.artist;
            Album = track.album;
            Title = track.title;
            updateTexts();
            setDuration(track.duration);

            // Server tracks are playable but not selectable; local files are both.
            IsSelectable = false;
            IsPlayable = true;
        }

        public GlobalTrackItem(MoFileInfo track)
        {
            JDataTrack = null;
            OwnTrack = track;
            IsAnyArtist = false;

            // This assignment must come after OwnTrack is set, because IsMae reads it. A non-music
            // local file opens btnMae, and any other file opens btnLocalMedia.
            DefaultTab = IsMae 
                ? ETabButtonsSelection.btnMae
                : ETabButtonsSelection.btnLocalMedia;

            Artist = track.Artist;
            Album = track.Album;
            Title = track.Title;
            updateTexts();
            // The local duration is divided by 1000 before formatting, while the server duration
            // above is passed unchanged.
            setDuration(track.Duration / 1000);

            IsSelectable = true;
            IsPlayable = true;
        }

        public Track JDataTrack
        {
            get;
            private set;
        }

        public MoFileInfo OwnTrack
        {
            get;
            private set;
        }

        public bool IsServerItem => JDataTrack != null;

        public bool IsAnyArtist
        {
            get;
            private set;
        }

        public string Artist
        {
            get;
            set;
        }

        public string Album
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string ArtistLine
        {
            get;
            set;
        }

        protected void updateTexts()
        {
            // Example: artist "A" and title "B" give "A - B". The Artist and Title setters don't
            // refresh this text, so updateTexts must be called again after changing them.
            DisplayTitle = Artist + " - " + Title;
        }

        public string DurationText
        {
            get;
            private set;
        }

        private void setDuration(int duration)
        {
            // The value is treated as seconds, and minutes are not split into hours. For example,
            // 245 gives "4:05" and 3725 gives "62:05".
            DurationText = string.Format("{0:D}:{1:D2}", duration / 60, duration % 60);
        }

        public bool IsMae => OwnTrack != null && !OwnTrack.IsMusic;

        protected override void downloadCover()
        {
            if (JDataTrack != null)
            {
                var image = new CachedServerImage(JDataTrack.coverURL, onCoverDownloaded).Image;
            }
            else
            {
                // A local file without a cover path leaves Cover null, and GlobalItem does not ask
                // again.
                if (!string.IsNullOrEmpty(OwnTrack.CoverPath))
                {
                    Cover = ImageUtils.GetImageFromFile(OwnTrack.CoverPath);
                }
            }
        }

        private IxroVex.GlobalTrackItemDisplayData itemDisplayData;
        protected GlobalTrackItemDisplayData playItemDisplayData;

        public override SolneTor.ItemDisplayData getDisplayItem()
        {
            // Display data is created and cached here only for local tracks. A server track
            // returns null until setLivingItemDisplayData supplies one.
            if (itemDisplayData is null && OwnTrack != null)
                itemDisplayData = GlobalTrackItemDisplayData.createGlobalTrackItemDisplayData(this);

            return itemDisplayData;
        }

        public void setLivingItemDisplayData(GlobalTrackItemDisplayData itemDisplayData)
        {
            this.itemDisplayData = itemDisplayData;
            this.itemDisplayData.setAttachedTabPlayingItem(this);
        }

        public void setPlayItemDisplayData(GlobalTrackItemDisplayData playItemDisplayData)
        {
            this.playItemDisplayData = playItemDisplayData;
            this.playItemDisplayData.setAttachedTabPlayingItem(this);
        }
    }
}
