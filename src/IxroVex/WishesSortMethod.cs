namespace IxroVex
{
    /// <summary>
    /// Order of the wishes in the wishes tree; the value is stored in the config
    /// (CMusicFinderConfig.WishesSortMethod). byDateAdded, the newest wish first, is 0 and the
    /// default.
    /// </summary>
    public enum WishesSortMethod
    {
        byDateAdded = 0,
        byArtist = 1,
        byTitle = 2
    }
}
