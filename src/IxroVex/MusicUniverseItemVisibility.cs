namespace IxroVex
{
    /// <summary>
    /// How a group of Music Universe items is shown. picture and points are also the positions of
    /// the two thresholds of a visibility table (items above the first are drawn with a picture,
    /// items between the two as points).
    /// </summary>
    public enum MusicUniverseItemVisibility
    {
        picture,
        points,
        Labels_And_Points
    }
}
