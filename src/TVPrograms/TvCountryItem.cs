/*
 * Wraps a broadcast TvCountry record as a bindable, read-only item for views, and offers a shared
 * placeholder item for an unknown region.
 */
namespace TVPrograms
{
    using jData.broadcast.tv;
    using ManagedInterfaces;

    public class TvCountryItem : BindableObject
    {
        /// <summary>
        /// Built through the private constructor, so only CountryCode is set; Name and Flag stay
        /// null and HasRichContent stays false.
        /// </summary>
        public static TvCountryItem UnknownRegionItem { get; } = new TvCountryItem {CountryCode = "ZZ"};

        private TvCountryItem()
        {
        }

        public TvCountryItem(TvCountry tvCountry)
        {
            CountryCode = tvCountry.country;
            HasRichContent = tvCountry.richcontent;
            Name = tvCountry.name;
            Flag = tvCountry.flag;

            // When the country field is empty, the code comes from countryUID with "/country/"
            // removed, so "/country/DE" gives "DE".
            if (string.IsNullOrEmpty(tvCountry.country))
            {
                CountryCode = tvCountry.countryUID.Replace("/country/", string.Empty);
            }
        }

        public string CountryCode { get; private set; }

        public bool HasRichContent { get; private set; }

        public string Name { get; private set; }

        public string Flag { get; private set; }
    }
}
