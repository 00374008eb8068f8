namespace Music
{
    /// <summary>
    /// A radio station tile of the overview: logo, name, country flag, bitrate and stream format.
    /// </summary>
    public abstract class OverviewRadioItem : OverviewItem
    {
        protected OverviewRadioItem(object source) : base(source)
        {
        }

        public string Name { get; set; }
        public object CountryFlag { get; set; }
        public int Bitrate { get; set; }
        public string StreamFormat { get; set; }
    }
}
