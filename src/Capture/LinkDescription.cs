/*
 * Holds one link for the download queue as four public text fields, with the clip UID as its key.
 */
namespace Capture
{
    /// <summary>
    /// A link put into the download queue, keyed by the clip UID.
    /// </summary>
    public class LinkDescription
    {
        public string clipUID;
        public string url;
        public string title;
        public string sourceKey;

        public LinkDescription()
        {
            clipUID = string.Empty;
            url = string.Empty;
            title = string.Empty;
            sourceKey = string.Empty;
        }

        public LinkDescription(string clipUID, string url, string title, string sourceKey)
        {
            // Only clipUID is kept exactly as passed, so it can be null; url, title and source key
            // fall back to empty strings.
            this.clipUID = clipUID;
            this.url = url ?? string.Empty;
            this.title = title ?? string.Empty;
            this.sourceKey = sourceKey ?? string.Empty;
        }
    }
}
