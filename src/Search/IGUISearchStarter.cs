/*
 * Lets GUI code start a search for an artist and track, or for a station given as a stream item.
 */
using IxroVex;

namespace Search
{
    public interface IGUISearchStarter
    {
        void startSearchForArtistOrTrack(string artist, string track);
        void startSearchForStation(RTStreamItem streamItem);
    }
}
