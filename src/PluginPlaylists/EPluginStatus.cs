namespace PluginPlaylists
{
    /// <summary>
    /// Possible statuses for the plugin.
    /// </summary>
    public enum EPluginStatus
    {
        /// <summary>
        /// RUNNING is set to zero, so it is also the default value.
        /// </summary>
        RUNNING = 0,
        COMPLETED,
        CANCELED,
        FAILED
    }
}
