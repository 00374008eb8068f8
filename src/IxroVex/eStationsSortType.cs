namespace IxroVex
{
    /// <summary>
    /// Sort order of the station lists; stored as its number in the AutoRip config and sent to
    /// the server by name.
    /// </summary>
    public enum eStationsSortType
    {
        ranking = 0,
        name = 1,
        bitrate = 2,
        country = 3
    }
}
