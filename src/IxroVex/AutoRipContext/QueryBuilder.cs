using System.Collections.Specialized;
using System.Web;
using IxroVex.TormeraServerAPI;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Builds the query parameters of the radio requests: resource and tile layout, the
    /// client's location and sort order, the station restrictions, the left side selection and
    /// the mass recording limit. Location and sort are static, set once at start and on change.
    /// </summary>
    public class QueryBuilder
    {
        public static string CountryCode { get; set; }
        public static string Latitude { get; set; }
        public static string Longitude { get; set; }
        public static eStationsSortType SortType { get; set; }

        private readonly RadioStationsRestrictionsDataModel restrictions;
        private readonly LeftSideRestrictions leftSideRestrictions;
        private readonly RippingLimitDataModel limitDataModel;
        private readonly BroadcastViewsTilesInfo tilesInfo;

        /// <summary>
        /// Any part may be null; its parameters are then left out (the station count requests
        /// use only the restrictions).
        /// </summary>
        public QueryBuilder(RadioStationsRestrictionsDataModel restrictions, LeftSideRestrictions leftSideRestrictions,
            RippingLimitDataModel limitDataModel, BroadcastViewsTilesInfo tilesInfo)
        {
            this.restrictions = restrictions;
            this.leftSideRestrictions = leftSideRestrictions;
            this.limitDataModel = limitDataModel;
            this.tilesInfo = tilesInfo;
        }

        /// <summary>
        /// "resource" first, then the tile layout of the current view mode.
        /// </summary>
        public NameValueCollection GetResourceAndTilesParams(string resource)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);
            parameters.Add("resource", resource);
            if (tilesInfo != null)
            {
                bool withLeftSide = leftSideRestrictions != null && leftSideRestrictions.LayoutView == eColumnLayoutView.layout_2_columns;
                TormeraServerBaseAPI.addTilesModeToParams(parameters,
                    withLeftSide ? tilesInfo.RowTilesCount_IncludingLeftSide : tilesInfo.RowTilesCount_WithoutLeftSide);
            }
            return parameters;
        }

        public NameValueCollection GetFilterParams(bool restrictedMassRipping, bool restrictedForLeftSideList, bool restrictedMassRippingGenre, string resource, string command = null)
        {
            NameValueCollection parameters = GetResourceAndTilesParams(resource);
            if (!string.IsNullOrEmpty(command))
            {
                parameters.Add("command", command);
            }
            if (!string.IsNullOrEmpty(CountryCode))
            {
                parameters.Add("country", CountryCode);
            }
            if (!string.IsNullOrEmpty(Latitude) && !string.IsNullOrEmpty(Longitude))
            {
                parameters.Add("lat", Latitude);
                parameters.Add("long", Longitude);
            }
            parameters.Add("sort", SortType.ToString());
            if (restrictions != null)
            {
                restrictions.AddToParams(parameters, restrictedMassRipping, restrictedMassRippingGenre);
            }
            if (restrictedForLeftSideList && leftSideRestrictions != null)
            {
                leftSideRestrictions.AddToParams(parameters);
            }
            if (restrictedMassRipping && limitDataModel != null && limitDataModel.IsLimited)
            {
                parameters.Add("limit", limitDataModel.MaxParallelStations.ToString());
            }
            return parameters;
        }
    }
}
