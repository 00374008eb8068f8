namespace ManagedInterfaces
{
    /// <summary>
    /// How a feature is limited at a level. The values are the raw numbers of the feature matrices
    /// (undefined 0 through enabled 8); the FeatLim* names are aliases.
    /// </summary>
    public enum FeatureLimitationType
    {
        Undefined = 0,
        Invisible = 1,
        Advertised = 2,
        FeatLimAdvertised = Advertised,
        Excluded = 3,
        Limited = 4,
        Timelimit = 5,
        Sizelimit = 6,
        LicenseOnDemand = 7,
        Enabled = 8,
        FeatLimEnabled = Enabled,
    }
}
