/*
 * Each call first builds a request body from the view parameters, then adds its own fields, and
 * sends the body through the base API's POST. Every static method returns a new instance that
 * wraps the result of that POST.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using IxroVex.TormeraServerAPI;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Server calls of the radio favourites: a station added by hand, a station dropped onto a
    /// list, a station moved inside a list. POST broadcast/radio/favorites/{addmanual|drop|move};
    /// the view parameters go along so the server can refresh the views it changed.
    /// </summary>
    public class RadioFavoritesAPI : TormeraServerBaseAPI
    {
        public const string Functionality = "broadcast";
        private const string BasePath = "broadcast/radio/favorites/";

        /// <summary>
        /// Protected, so instances come only from the static calls below.
        /// </summary>
        protected RadioFavoritesAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        /// <summary>
        /// Null view parameters give an empty body and null keys are skipped; a key with several
        /// values is stored as the comma-joined string that the NameValueCollection indexer
        /// returns.
        /// </summary>
        private static Dictionary<string, object> body(NameValueCollection viewParams)
        {
            var b = new Dictionary<string, object>();
            if (viewParams != null)
            {
                foreach (string key in viewParams.AllKeys)
                {
                    if (key != null)
                    {
                        b[key] = viewParams[key];
                    }
                }
            }
            return b;
        }

        /// <summary>values: country, name, url, bitrate, streamType.</summary>
        public static RadioFavoritesAPI AddManualStation(Dictionary<string, object> values, NameValueCollection viewParams)
        {
            var b = body(viewParams);
            // The values are added after the view parameters, so a value with the same key
            // overwrites the parameter.
            foreach (var kv in values)
            {
                b[kv.Key] = kv.Value;
            }
            return new RadioFavoritesAPI(POST(Functionality, BasePath + "addmanual", b, false));
        }

        public static RadioFavoritesAPI DropStation(int sourceItemID, int destinationItemID, string sourceSubresource, string destinationSubresource, NameValueCollection viewParams)
        {
            var b = body(viewParams);
            // The call's own fields are written last and override any view parameter of the same
            // name.
            b["sourceItem"] = sourceItemID;
            b["destinationItem"] = destinationItemID;
            b["sourceSubresource"] = sourceSubresource;
            b["destinationSubresource"] = destinationSubresource;
            return new RadioFavoritesAPI(POST(Functionality, BasePath + "drop", b, false));
        }

        public static RadioFavoritesAPI MoveStation(int sourceItemID, int destinationItemID, bool isUp, NameValueCollection viewParams)
        {
            var b = body(viewParams);
            b["sourceItem"] = sourceItemID;
            b["destinationItem"] = destinationItemID;
            // The direction is sent as the text up or down.
            b["direction"] = isUp ? "up" : "down";
            return new RadioFavoritesAPI(POST(Functionality, BasePath + "move", b, false));
        }
    }
}
