namespace ManagedInterfaces
{
    /// <summary>
    /// A tab or panel that needs the internet; the internet status disables it while offline.
    /// </summary>
    public interface InternetDependingTabData
    {
        bool IsEnabled { get; set; }
    }
}
