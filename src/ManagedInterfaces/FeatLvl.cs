namespace ManagedInterfaces
{
    /// <summary>
    /// Feature level of a product in one feature group. The numeric value is the column index in
    /// the feature rows of FeatureLimitations, and the best level of several licences is the
    /// highest value.
    /// </summary>
    public enum FeatLvl
    {
        Demo = 0,
        DemoPlus = 1,
        Platinum = 2,
        Standard = 3,
        Premium = 4,
    }
}
