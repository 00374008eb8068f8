namespace GlobalPlayer
{
    /// <summary>
    /// A tab that plays its own items (for instance through a search plugin) instead of giving
    /// the player a file or stream. The live player hands such items to it.
    /// </summary>
    public interface ICustomLivePlayer
    {
        /// <summary>
        /// Returns false when the item cannot be played.
        /// </summary>
        bool PlayItem(object item);
    }
}
