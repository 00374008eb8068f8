/*
 * Three music tabs; Search is zero and so the default value.
 */
namespace SearchMusic
{
    public enum MusicTabType
    {
        Search,
        Wishes,
        MyMusic,
    }
}
