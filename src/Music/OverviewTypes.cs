/*
 * Nine overview kinds; None is zero, so unset fields read as None.
 */
namespace Music
{
    public enum OverviewTypes
    {
        None,
        Track,
        Artist,
        Album,
        Playlist,
        Genre,
        TopCharts,
        RadioStation,
        Style
    }
}
