namespace ManagedInterfaces
{
    /// <summary>
    /// How reliable the movie name found for a captured video is; None means no name was found.
    /// </summary>
    public enum MovieNameQuality
    {
        None = 0,
        Bad,
        Good,
    }
}
