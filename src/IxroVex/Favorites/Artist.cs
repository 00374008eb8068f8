/*
 * Wraps a jData.media.Artist for data binding: ItemId, Uid and Name read straight through to the
 * wrapped record, while the cover URL is kept in its own notifying field.
 */
using ManagedInterfaces;
using System;

namespace IxroVex.Favorites
{
    public class Artist : BindableObject, IFavoriteItem
    {
        private jData.media.Artist artist;
        private string coverUrl;

        public Artist(jData.media.Artist artist)
        {
            this.artist = artist;
            this.coverUrl = artist.coverUrl;
        }

        public Int32 ItemId => artist.itemID;
        public string Uid => artist.artistUID;
        public String Name => artist.artist;

        public String CoverUrl
        {
            get => coverUrl;
            set => SetAndNotify(ref coverUrl, value);
        }

        /// <summary>
        /// Name has no setter, so its change is raised here by hand; CoverUrl goes through its own
        /// setter and SetAndNotify.
        /// </summary>
        internal void SetArtist(jData.media.Artist artist)
        {
            this.artist = artist;
            Notify(nameof(Name));
            CoverUrl = artist.coverUrl;
        }
    }
}
