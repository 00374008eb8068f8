using System.Collections.ObjectModel;

namespace IxroVex.Favorites
{
    /// <summary>
    /// The entries of one favourite list (stations, artists ...) as bindings show them.
    /// </summary>
    public class FavoritesCollection : ObservableCollection<IFavoriteItem>
    {
    }
}
