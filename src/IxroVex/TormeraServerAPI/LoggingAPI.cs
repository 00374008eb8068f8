/*
 * Sends user data events to the log functionality of the server and returns the raw response text.
 * Events flagged Log2Es go to log/log2es with command and parameters as index and payload; all
 * others get the current session id added to their parameters and go to log/log as path and body.
 */
using System.Collections.Generic;
using fastJSON;
using IxroVex.TormeraEvents;

namespace IxroVex.TormeraServerAPI
{
    public class LoggingAPI : TormeraServerBaseAPI
    {
        public const string Functionality = "log";

        protected LoggingAPI(TormeraServerBaseAPI apiBase)
            : base(apiBase)
        {
        }

        public static string LogUserDataEvent(UserDataEvents.EventRequest eventRequest)
        {
            if (eventRequest.Log2Es)
            {
                var bodyData = new Dictionary<string, object>
                {
                    {"index", eventRequest.Command},
                    {"payload", eventRequest.Parameters},
                };
                
                return new LoggingAPI(POST(Functionality, "log/log2es", bodyData, false)).Request() as string;
            }

            // Writes into the caller's Parameters; with no current session the key is still set,
            // to null.
            eventRequest.Parameters["session"] = GetCurrentSession()?.TormeraSessionID;
            
            var body = new Dictionary<string, object>
            {
                {"path", eventRequest.Command},
                {"body", eventRequest.Parameters},
            };
            return new LoggingAPI(POST(Functionality, "log/log", body, false)).Request() as string;
        }

        protected override object ProcessJSON(string jsonString)
        {
            return jsonString;
        }

        public class TemplistInfo
        {
            public string templistUID { get; set; }
        }
    }
}
