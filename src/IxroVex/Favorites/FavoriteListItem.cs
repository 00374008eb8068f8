/*
 * Presents a jData.favorites.Favlist to bindable UI, reading uid, id, name, count, colour index
 * and active state through from the record, and holds a separate FavoritesCollection for the
 * list's entries.
 */
using ManagedInterfaces;
using System;

namespace IxroVex.Favorites
{
    public class FavoriteListItem : BindableObject
    {
        private jData.favorites.Favlist favlist;
        private FavoritesCollection favorites = new FavoritesCollection();

        public FavoriteListItem(jData.favorites.Favlist favlist)
        {
            this.favlist = favlist;
        }

        public string Uid => favlist.favlistUID;
        public int ItemId => favlist.itemID;

        public string Name => favlist.name;
        public Int32 Count => favlist.countFavorites;
        public Int32 ColorIndex => (Int32)favlist.colorIndex;
        public Boolean IsActive => favlist.isActive;

        public FavoritesCollection Favorites
        {
            get => favorites;
            // A null assignment is swapped for an empty collection, so Favorites is never null.
            set => SetAndNotify(ref favorites, value ?? new FavoritesCollection());
        }

        /// <summary>
        /// Swaps the record and re-raises the displayed properties; Uid and ItemId are not
        /// re-notified.
        /// </summary>
        internal void SetFavlist(jData.favorites.Favlist favlist)
        {
            this.favlist = favlist;
            Notify(nameof(IsActive));
            Notify(nameof(Name));
            Notify(nameof(Count));
            Notify(nameof(ColorIndex));
        }

        public void RefreshColor()
        {
            Notify(nameof(ColorIndex));
        }
    }
}
