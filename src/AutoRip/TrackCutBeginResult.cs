/*
 * Enumerates nine outcomes of a track begin cut, numbered from zero in declaration order, so
 * reordering changes any integer-cast value.
 */
namespace AutoRip
{
    public enum TrackCutBeginResult
    {
        newbeginfound,
        positionok_nocutrequested,
        positionok_silencefailed,
        positionfailed,
        trackskipped_nomedialoadid,
        trackskipped_incomplete,
        duplicatedevent_songid,
        invalid_eventsyntax,
        notrecording_stream,
    }
}
