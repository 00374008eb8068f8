/*
 * Enumerates fifteen realignment outcomes numbered from zero. Names shared with the begin and end
 * result enums carry other values: duplicatedevent_songid is 6, 5 and 10 across the three, so map
 * between them by name.
 */
namespace AutoRip
{
    public enum TrackCutRealignmentResult
    {
        cutsuccessfully,
        bothpositionok_clientexporterror,
        bothpositionok_tracktooshort,
        bothpositionok_cutqualityfiltered,
        bothpositionok_blacklistfiltered,
        beginpositionfailed,
        endpositionfailed,
        serverdiscarded_trackthrowaway,
        invalid_eventsyntax,
        timeout_notrackcutrealignmentevent,
        duplicatedevent_songid,
        notrecording_stream,
        notrackbeginevent,
        notrackendevent,
        notrecording_trackendwasdiscarded,
    }
}
