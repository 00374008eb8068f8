/*
 * Exposes a get-only Children collection of overview track items.
 */
using BelsaTra.Utils;

namespace Music
{
    public interface IOverviewParent
    {
         ObservableCollectionWithLimit<OverviewTrackItem> Children { get; }
    }
}
