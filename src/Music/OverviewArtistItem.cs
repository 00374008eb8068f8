namespace Music
{
    /// <summary>
    /// An artist tile of the overview. Its cover is the artist picture url.
    /// </summary>
    public abstract class OverviewArtistItem : OverviewItem
    {
        protected OverviewArtistItem(object source) : base(source)
        {
        }

        public string Name { get; set; }

        private string coverUrl;
        public new virtual string CoverPath
        {
            get { return coverUrl; }
            set { SetAndNotify(ref coverUrl, value, nameof(CoverPath)); }
        }
    }
}
