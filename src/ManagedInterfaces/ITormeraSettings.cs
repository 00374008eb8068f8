namespace ManagedInterfaces
{
    /// <summary>
    /// Start settings the kernel gives each component in initializeComponent.
    /// </summary>
    public interface ITormeraSettings
    {
        ITormeraConfig getTormeraConfig();

        /// <summary>
        /// True when the program was started with Windows (no window shown at start).
        /// </summary>
        bool IsWindowsStartup { get; }
    }
}
