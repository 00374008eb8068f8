/*
 * Asks the server's distribution servlet to assign a set of share ids and returns the raw reply
 * text. The nested API class builds the query and skips JSON parsing. The outer static method runs
 * the request and records a 409 error in a process-wide flag.
 */
using IxroVex.TormeraServerAPI;
using System.Web;

namespace IxroVex
{
    public class DistributionServerHelper
    {
        private class AnywhereHelperApi : TormeraServerBaseAPI
        {
            public const string ShareVersionProtocol = "4";
            public const string Functionality = "TormeraShare";

            protected AnywhereHelperApi(TormeraServerBaseAPI apiBase) : base(apiBase)
            {
            }

            public override bool UseApiVersion => false;

            public override bool UseSessionId => false;

            /// <summary>
            /// Returning the body unchanged is what lets the outer method read the request result
            /// as a string.
            /// </summary>
            protected override object ProcessJSON(string jsonString)
            {
                return jsonString;
            }

            public static AnywhereHelperApi GetDistributionServlet(string purpose, string allShareIds)
            {
                // Parsing an empty query string gives an empty, writable collection to which the
                // parameters are then added.
                var urlParams = HttpUtility.ParseQueryString("");
                urlParams.Add("command", "assign");
                urlParams.Add("shareids", allShareIds);
                urlParams.Add("shareversion", ShareVersionProtocol);
                urlParams.Add("tormeraversion", TormeraInfo.Instance.AppVersion);
                urlParams.Add("uuid", TormeraInfo.Instance.GetUUID());
                urlParams.Add("purpose", purpose);
                return new AnywhereHelperApi(GET(Functionality, "TormeraShare/DistributionServlet", urlParams));
            }
        }

        /// <summary>
        /// It is only ever set to true, on a 409 reply, and nothing in this class clears it again.
        /// </summary>
        public static bool IsAnywhereBlockedByServer { get; private set; } = false;

        public static string GetDistributionServlet(string purpose, string allShareIds)
        {
            var api = AnywhereHelperApi.GetDistributionServlet(purpose, allShareIds);
            var result = api.Request();
            // If Error is null, the lifted comparison is false, so the flag keeps its current
            // value.
            if (api.Error?.ErrorNumber == 409)
            {
                IsAnywhereBlockedByServer = true;
            }
            // A result that is not a string comes back as null here.
            return result as string;
        }
    }
}
