using System;

namespace SearchMusic
{
    /// <summary>
    /// Kinds of search proposals a proposal request asks for, combined as flags. The lower-case
    /// names are the spellings the music search uses for the same kinds (artist = Artists,
    /// track = Tracks); videos and mblink ask for video clips and for links of the music database.
    /// </summary>
    [Flags]
    public enum Proposals
    {
        None = 0x0000,
        Artists = 0x0001,
        Tracks = 0x0002,
        TracksForAnyArtist = 0x0004,
        Compilations = 0x0008,
        RadioStations = 0x0010,
        Genres = 0x0020,
        videos = 0x0040,
        mblink = 0x0080,

        artist = Artists,
        track = Tracks,
    }
}
