using System;
using BelsaTra.ArtistBrowser;

namespace Music
{
    /// <summary>
    /// The main item before and after a change of the Music main item selection.
    /// </summary>
    public class MainItemSelectionChangedEventArgs : EventArgs
    {
        public MainItemSelectionChangedEventArgs(SearchProposalItem oldItem, SearchProposalItem newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public SearchProposalItem OldItem { get; }
        public SearchProposalItem NewItem { get; }
    }
}
