namespace ManagedInterfaces
{
    /// <summary>
    /// A search plugin of the plugin host (a music service the search can get content from).
    /// </summary>
    public interface IPluginManaged
    {
        string Name { get; }

        /// <summary>
        /// Whether the plugin can get content in more than one way (e.g. record or download), so
        /// it has options to choose from.
        /// </summary>
        bool SupportsDifferentContentRetrievingModes { get; }
    }
}
