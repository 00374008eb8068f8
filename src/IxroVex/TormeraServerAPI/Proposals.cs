/*
 * Bit flags for proposal kinds; values combine with bitwise OR, and None is zero.
 */
using System;

namespace IxroVex.TormeraServerAPI
{
    [Flags]
    public enum Proposals
    {
        None = 0x0000,
        Artists = 0x0001,
        ArtistTracks = 0x0002,
        TracksForAnyArtist = 0x0004,
        Compilations = 0x0008,
        Stations = 0x0010,
        Genre = 0x0020,
    }
}
