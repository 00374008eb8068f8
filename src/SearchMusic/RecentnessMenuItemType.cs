/*
 * Six recentness menu item kinds, with Separator at zero and so the default.
 */
namespace SearchMusic
{
    public enum RecentnessMenuItemType
    {
        Separator,
        HotTrack,
        Popular,
        Evergreen,
        TimeHeader,
        TopCharts,
    }
}
