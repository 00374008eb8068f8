using System.Collections.ObjectModel;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;

namespace IxroVex.Favorites
{
    /// <summary>
    /// The user's favourite lists as the server keeps them, and the one that is active (new
    /// favourites go there). Refresh loads them again; entries keep their objects across
    /// refreshes, matched by UID, so bindings stay attached.
    /// </summary>
    public class FavoritesDataModel : BindableObject
    {
        private static readonly FavoritesDataModel instance = new FavoritesDataModel();
        public static FavoritesDataModel Instance { get { return instance; } }

        private FavoriteListItem activeList;
        private bool listening;

        /// <summary>
        /// Loads the lists now (on a worker task) and again whenever the server reports a change
        /// of the favourite lists.
        /// </summary>
        public void StartListening()
        {
            if (!listening)
            {
                listening = true;
                IxroVex.TormeraEvents.TormeraEventsFacade.Instance.AddMessageListener(FavoritesAPI.Functionality, FavoritesAPI.FavListResource,
                    ev => System.Threading.Tasks.Task.Run(() => Refresh()));
            }
            System.Threading.Tasks.Task.Run(() => Refresh());
        }

        public ObservableCollection<FavoriteListItem> AllFavLists { get; } = new ObservableCollection<FavoriteListItem>();

        /// <summary>
        /// The active list, or null when the user has none (or nothing was loaded yet).
        /// </summary>
        public FavoriteListItem ActiveList
        {
            get { return activeList; }
            private set { SetAndNotify(ref activeList, value, "ActiveList"); }
        }

        /// <summary>
        /// Asks the server for the lists (blocking; call off the UI thread) and applies them.
        /// Returns false when the server gave no answer.
        /// </summary>
        public bool Refresh()
        {
            var view = FavoritesAPI.GetFavLists().Request() as jData.ListView;
            if (view == null || view.data == null)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "FavoritesDataModel: no favourite lists from server");
                return false;
            }
            var lists = view.data.OfType<jData.favorites.Favlist>().ToList();
            UIDispatcher.BeginInvoke(() => apply(lists));
            return true;
        }

        private void apply(System.Collections.Generic.List<jData.favorites.Favlist> lists)
        {
            foreach (var old in AllFavLists.ToList())
            {
                if (!lists.Any(l => l.favlistUID == old.Uid))
                {
                    AllFavLists.Remove(old);
                }
            }
            foreach (var fl in lists)
            {
                var existing = AllFavLists.FirstOrDefault(i => i.Uid == fl.favlistUID);
                if (existing != null)
                {
                    existing.SetFavlist(fl);
                }
                else
                {
                    AllFavLists.Add(new FavoriteListItem(fl));
                }
            }
            ActiveList = AllFavLists.FirstOrDefault(i => i.IsActive);
        }
    }
}
