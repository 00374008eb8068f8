namespace IxroVex
{
    /// <summary>
    /// The view that draws the Music Universe map. The data model tells it when the whole data
    /// was (re)loaded and when the set of items to draw changed (filter, zoom, position).
    /// </summary>
    public interface IMusicUniverseViewPort
    {
        void ViewLoaded();
        void FilterChanged();
    }
}
