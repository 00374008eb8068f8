namespace IxroVex
{
    /// <summary>
    /// A navigable label of the radio views (category, breadcrumb, favourite list ...).
    /// </summary>
    public class RTListLabelItem : RTListItem
    {
        public RTListLabelItem()
        {
            NavType = eRadioViewNavigationType.normal;
        }

        public RTListLabelItem(jData.broadcast.Label label)
            : base(label)
        {
            NavType = eRadioViewNavigationType.normal;
            if (label != null)
            {
                Count = label.count;
                Logo = label.logo;
                IsPinnable = label.isPinned.HasValue;
                IsPinned = 1 == (label.isPinned ?? 0);
            }
        }

        /// <summary>
        /// Kind of view the label leads to; a search breadcrumb repeats the search.
        /// </summary>
        public eRadioViewNavigationType NavType { get; set; }

        /// <summary>
        /// The navigation target in the form of the old API context (base path and URL joined).
        /// </summary>
        public string OldContext { get; set; }

        public int Count { get; set; }
        public string Logo { get; set; }
        public bool IsPinnable { get; set; }
        public bool IsPinned { get; set; }

        /// <summary>
        /// Joins the view's base path and a label URL into one context path. A URL that already
        /// starts with the base path, or an empty base path, gives the URL itself.
        /// </summary>
        public static string TranslateToNewApiToOldContext(string basePath, string navigationUrl)
        {
            if (string.IsNullOrEmpty(navigationUrl))
            {
                return basePath ?? string.Empty;
            }
            if (string.IsNullOrEmpty(basePath) || navigationUrl.StartsWith(basePath))
            {
                return navigationUrl;
            }
            return basePath.TrimEnd('/') + "/" + navigationUrl.TrimStart('/');
        }
    }
}
