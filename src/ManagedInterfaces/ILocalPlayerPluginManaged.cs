namespace ManagedInterfaces
{
    /// <summary>
    /// A plugin that drives a locally installed player application (software source of the
    /// search).
    /// </summary>
    public interface ILocalPlayerPluginManaged
    {
        string Name { get; }

        /// <summary>
        /// Whether the plugin is connected to the player application.
        /// </summary>
        bool IsConnected { get; }

        void Connect();

        void Disconnect();
    }
}
