namespace IxroVex
{
    /// <summary>
    /// Drawing size of a Music Universe item, from the largest label down to a plain point. The
    /// value of a size is its position in the item-size tables of MUSectionDataModel (index 0 is
    /// the largest), so the order must stay as it is.
    /// </summary>
    public enum MusicUniverseItemSize
    {
        largest,
        large,
        medium7,
        medium6,
        medium5,
        medium4,
        medium3,
        medium2,
        medium1,
        small,
        points
    }
}
