namespace ManagedInterfaces
{
    /// <summary>
    /// Settings of radio recording (AutoRip).
    /// </summary>
    public interface IAutoRipConfig
    {
        /// <summary>
        /// Sort order of the station lists (an eStationsSortType value).
        /// </summary>
        int getSortType();
        void setSortType(int sortType);

        /// <summary>
        /// The user's station restrictions in their config form ("key=value;key=value", lists
        /// comma separated).
        /// </summary>
        string getRadioStationsRestrictionsCfg();
        void setRadioStationsRestrictionsCfg(string cfg);

        /// <summary>
        /// The left-side navigation state in its config form ("key=value;key=value").
        /// </summary>
        string getRadioLeftSideRestrictionCfg();
        void setRadioLeftSideRestrictionCfg(string cfg);

        /// <summary>
        /// Set when the user asked not to be warned about low stream quality again.
        /// </summary>
        bool getDontBotherQualityWarning();
        void setDontBotherQualityWarning(bool dontBother);
    }
}
