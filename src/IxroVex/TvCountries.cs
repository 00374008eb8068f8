/*
 * Process-wide bindable holder of the available TV countries and the selected one. Setting a new
 * country that has a code also stores that code in the TV programs configuration.
 */
using ManagedConfig;
using System.Collections.Generic;
using TVPrograms;

namespace IxroVex
{
    public class TvCountries : ManagedInterfaces.BindableObject
    {
        public static TvCountries Instance { get; } = new TvCountries();

        #region Available TV Countries
        private List<TvCountryItem> tvCountries = new List<TvCountryItem>();
        public List<TvCountryItem> AvailableCountries
        {
            get { return tvCountries; }
            set { SetAndNotify(ref tvCountries, value); }
        }
        #endregion

        #region Current TV Country
        private TvCountryItem currentTvCountry;
        public TvCountryItem CurrentTvCountry
        {
            // Never returns null: an unset country reads as the unknown-region item.
            get { return currentTvCountry ?? TvCountryItem.UnknownRegionItem; }
            set
            {
                // The config is written only when SetAndNotify reports a change and the new
                // country has a non-empty code. Setting null leaves the stored code as it was.
                if (SetAndNotify(ref currentTvCountry, value) && !string.IsNullOrEmpty(value?.CountryCode))
                    ManagedConfig.TVProgramsConfig.Instance.TvCountryCode = value.CountryCode;
            }
        }
        #endregion
    }
}
