namespace ManagedInterfaces
{
    /// <summary>
    /// Edition view of the program; decides the tab set. Undefined (0, the
    /// value of an unset field) means no view was chosen yet.
    /// </summary>
    public enum TormeraViewType
    {
        Undefined = 0,
        TormeraOne = 1,
        Tunebite = 2,
        Radiotracker = 3,
        Light = 4,
        Moviebox = 5,
        TormeraStandard = 6,
        MusicRocket = 7,
        MusicRecorder = 8,
        Stash = 9,
        Universe = 10,
    }
}
