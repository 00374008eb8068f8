/*
 * Syncs results into an output list handed over through SetOutputList and exposes a settable
 * IsRunning flag.
 */
using BelsaTra.Utils;

namespace Music
{
    public interface IOverviewCollectionChangedManager
    {
        void SyncResultsToVm();
        void SetOutputList(ObservableCollectionWithLimit<OverviewTrackItem> outputList);
        bool IsRunning { get; set; }
    }
}
