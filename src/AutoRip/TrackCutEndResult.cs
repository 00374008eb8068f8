/*
 * Enumerates ten outcomes of a track end cut, numbered from zero in declaration order, so
 * reordering changes any value cast to or from an integer.
 */
namespace AutoRip
{
    public enum TrackCutEndResult
    {
        newendfound,
        positionok_silencefailed,
        positionfailed,
        timeout_notrackendevent,
        notrecording_trackbeginwasdiscarded,
        duplicatedevent_songid,
        invalid_eventsyntax,
        notrecording_stream,
        serverdiscarded_trackthrowaway,
        clienterror,
    }
}
