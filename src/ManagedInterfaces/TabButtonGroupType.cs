namespace ManagedInterfaces
{
    /// <summary>
    /// Group of the left pane in which a tab button is shown.
    /// </summary>
    public enum TabButtonGroupType
    {
        DashboardGroup = 0,
        Music_More,
        Capture,
        Youtube_Downloader,
        Convert,
        Media_Center,
    }
}
