namespace Capture
{
    /// <summary>
    /// The legal note the server sends with the capture sites; empty until server data arrives.
    /// </summary>
    public class SiteHintsDisclaimer
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string LinkText { get; set; }
        public string LinkUrl { get; set; }

        public SiteHintsDisclaimer()
        {
            Title = string.Empty;
            Text = string.Empty;
            LinkText = string.Empty;
            LinkUrl = string.Empty;
        }
    }
}
