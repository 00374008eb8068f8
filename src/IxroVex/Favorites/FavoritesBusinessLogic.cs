using System;
using System.Threading.Tasks;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Actions on the user's favourite lists that go to the server; the lists themselves are kept
    /// by FavoritesDataModel, which is refreshed after each change.
    /// </summary>
    public class FavoritesBusinessLogic
    {
        public static FavoritesBusinessLogic Instance { get; } = new FavoritesBusinessLogic();

        private FavoritesBusinessLogic()
        {
        }

        /// <summary>
        /// Makes the list the active one (new favourites go there) and reloads the lists. Returns
        /// whether the server accepted it; null does nothing.
        /// </summary>
        public async Task<bool> SetFavoriteAsync(FavoriteListItem favList)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid))
                return false;

            return await changeAsync(() => FavoritesAPI.Activate(favList.Uid), "SetFavoriteAsync");
        }

        /// <summary>
        /// Runs one favourites request off the calling thread, then reloads the lists. Returns
        /// whether the server accepted the request.
        /// </summary>
        private Task<bool> changeAsync(Func<FavoritesAPI> request, string what)
        {
            return Task.Run(() =>
            {
                try
                {
                    var api = request();
                    api.Request();
                    bool ok = api.Error == null;
                    FavoritesDataModel.Instance.Refresh();
                    return ok;
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.Error, "FavoritesBusinessLogic." + what + ": " + ex.Message);
                    return false;
                }
            });
        }

        public Task<bool> CreateListAsync(string name, int colorIndex)
        {
            if (string.IsNullOrWhiteSpace(name))
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.New(name.Trim(), colorIndex), "CreateListAsync");
        }

        public Task<bool> DeleteListAsync(FavoriteListItem favList)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid))
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.Delete(favList.Uid), "DeleteListAsync");
        }

        public Task<bool> RenameListAsync(FavoriteListItem favList, string newName)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid) || string.IsNullOrWhiteSpace(newName))
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.Rename(favList.Uid, newName.Trim()), "RenameListAsync");
        }

        public Task<bool> SetColorAsync(FavoriteListItem favList, int colorIndex)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid))
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.SetColor(favList.Uid, colorIndex), "SetColorAsync");
        }

        /// <summary>
        /// Puts the items (their uids) on the list.
        /// </summary>
        public Task<bool> AddToListAsync(FavoriteListItem favList, params string[] favoriteUids)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid) || favoriteUids == null || favoriteUids.Length == 0)
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.Add(favList.Uid, favoriteUids), "AddToListAsync");
        }

        public Task<bool> RemoveFromListAsync(FavoriteListItem favList, params string[] favoriteUids)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid) || favoriteUids == null || favoriteUids.Length == 0)
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.Remove(favList.Uid, FavoritesAPI.TargetModifiers.specified, false, favoriteUids), "RemoveFromListAsync");
        }

        /// <summary>
        /// Moves the items (list item ids of one concept class) behind the predecessor.
        /// </summary>
        public Task<bool> MoveAfterAsync(FavoriteListItem favList, string conceptClass, int predecessorItemId, int[] itemIds)
        {
            if (favList == null || string.IsNullOrEmpty(favList.Uid) || itemIds == null || itemIds.Length == 0)
                return Task.FromResult(false);
            return changeAsync(() => FavoritesAPI.MoveAfter(favList.Uid, conceptClass, predecessorItemId, itemIds), "MoveAfterAsync");
        }

        /// <summary>
        /// Loads the lists from the server (off the calling thread).
        /// </summary>
        public Task<bool> RefreshAsync()
        {
            return Task.Run(() => FavoritesDataModel.Instance.Refresh());
        }
    }
}
