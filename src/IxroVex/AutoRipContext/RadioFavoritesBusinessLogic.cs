using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Favourite station operations of the radio views: adding a station by hand, adding one by
    /// drag and drop onto a list, and moving one inside a list. The server answers with a refresh
    /// event for the changed view; the requests run on a worker task.
    /// </summary>
    public class RadioFavoritesBusinessLogic
    {
        private readonly QueryBuilder queryBuilder;

        public RadioFavoritesBusinessLogic(QueryBuilder queryBuilder)
        {
            this.queryBuilder = queryBuilder;
        }

        /// <summary>
        /// values: country, name (JSON-escaped), url, bitrate, streamType.
        /// </summary>
        public Task AddManualStation(Dictionary<string, object> values)
        {
            return run("AddManualStation", () => RadioFavoritesAPI.AddManualStation(values, queryBuilder.GetResourceAndTilesParams("radio")));
        }

        public Task AddStationByDragAndDrop(int sourceItemID, int destinationItemID, string sourceSubresource, string destinationSubresource)
        {
            return run("AddStationByDragAndDrop", () => RadioFavoritesAPI.DropStation(sourceItemID, destinationItemID, sourceSubresource, destinationSubresource,
                queryBuilder.GetResourceAndTilesParams("radio")));
        }

        public Task MoveStation(int sourceItemID, int destinationItemID, bool isUp)
        {
            return run("MoveStation", () => RadioFavoritesAPI.MoveStation(sourceItemID, destinationItemID, isUp, queryBuilder.GetResourceAndTilesParams("radio")));
        }

        private static Task run(string what, System.Func<TormeraServerBaseAPI> createRequest)
        {
            return Task.Run(() =>
            {
                var api = createRequest();
                api.Request();
                if (api.Error != null)
                {
                    Logger.qaRadioLog.Error("RadioFavoritesBusinessLogic." + what + " failed: " + api.Error.Description);
                }
            });
        }
    }
}
