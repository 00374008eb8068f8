/*
 * Progress of a simple search, from NotStarted, value zero and the default, through Searching to
 * Finished.
 */
using IxroVex.MM;
using MediaManager.Model;
using MediaManager.ViewModel;
using SearchMusic;
using MediaManager.TabMusic;
using IxroVex.Favorites;
using IxroVex.TormeraServerAPI;
using jData.media;
using IxroVex.TaskDialogs;

namespace IxroVex
{
    public enum SimpleSearchState
    {
        NotStarted,
        Searching,
        Finished
    }
}
