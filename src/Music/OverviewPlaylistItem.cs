namespace Music
{
    /// <summary>
    /// A playlist (compilation, chart) tile of the overview.
    /// </summary>
    public abstract class OverviewPlaylistItem : OverviewItem
    {
        protected OverviewPlaylistItem(object source) : base(source)
        {
        }

        public string Title { get; set; }

        /// <summary>
        /// Cover url of the playlist (kept in the base's CoverPath as well).
        /// </summary>
        public new string CoverPath
        {
            get { return base.CoverPath as string; }
            set { base.CoverPath = value; }
        }
        /// <summary>
        /// 0 when the year is unknown.
        /// </summary>
        public int Year { get; set; }
    }
}
