// Replaces fastJSON.JsonSerializerUtil of the public fastJSON library (not served).
using Newtonsoft.Json;

namespace fastJSON
{
    public static class JsonSerializerUtil
    {
        /// <summary>The text escaped as the inside of a JSON string (quotes, backslashes, control characters), without the quotes.</summary>
        public static string EscapeString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            string quoted = JsonConvert.ToString(text);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
