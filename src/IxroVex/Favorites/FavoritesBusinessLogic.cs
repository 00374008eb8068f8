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

        /// <summary>
        /// Loads the lists from the server (off the calling thread).
        /// </summary>
        public Task<bool> RefreshAsync()
        {
            return Task.Run(() => FavoritesDataModel.Instance.Refresh());
        }
    }
}
