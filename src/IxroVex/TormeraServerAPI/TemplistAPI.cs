/*
 * Creates, updates or imports templists on the server and returns the uid from the response. Both
 * methods post a body with name and content and await RequestAsync; ImportAsync also fixes the
 * format to website.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using fastJSON;
using jData.media;

namespace IxroVex.TormeraServerAPI
{
    public class TemplistAPI : TormeraServerBaseAPI
    {
        public const string Functionality = "templist";

        protected TemplistAPI(TormeraServerBaseAPI apiBase)
            : base(apiBase)
        {
        }

        public static async Task<string> CreateOrUpdateAsync(string name, List<TemplistItem> templistItems)
        {
            var body = new Dictionary<string, object>
            {
                {"content", templistItems},
                {"name", name},
            };
            var response = await new TemplistAPI(POST(Functionality, "templist/createOrUpdate", body, false)).RequestAsync() as TemplistInfo;

            return response?.templistUID;
        }

        public static async Task<string> ImportAsync(string name, string content)
        {
            var body = new Dictionary<string, object>
            {
                {"content", content},
                {"format", "website"},
                {"name", name},
            };
            var response = await new TemplistAPI(POST(Functionality, "templist/import", body, false)).RequestAsync() as TemplistInfo;

            return response?.templistUID;
        }

        protected override object ProcessJSON(string jsonString)
        {
            // A plain substring test: only responses mentioning templistUID are mapped to
            // TemplistInfo; others go to base handling, the caller's cast then gives null, and the
            // methods return a null uid.
            if (jsonString.Contains("templistUID"))
            {
                return JSON.Instance.ToObject<TemplistInfo>(jsonString);
            }
            return base.ProcessJSON(jsonString);
        }

        public class TemplistInfo
        {
            public string templistUID { get; set; }
        }
    }
}
