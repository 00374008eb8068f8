namespace Music
{
    /// <summary>
    /// An album tile of the overview.
    /// </summary>
    public abstract class OverviewAlbumItem : OverviewItem
    {
        protected OverviewAlbumItem(object source) : base(source)
        {
        }

        public string Title { get; set; }
        public string Artist { get; set; }
        /// <summary>
        /// 0 when the year is unknown.
        /// </summary>
        public int Year { get; set; }
    }
}
