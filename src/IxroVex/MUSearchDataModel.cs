/*
 * Turns typed text into artist, genre and track proposals and, once the user picks one, finds the
 * matching item in the parent model and brings it into view. SearchProposalDelegate filters each
 * section's source list through Search by case-insensitive prefix, fills a SearchProposalResults
 * and clears the remembered item. SearchProposalSelectionDone looks the picked proposal up by UId
 * or, for genres, by display text. It stores the item as SearchedItem and asks Parent to zoom and
 * center it. All section lists and debug switches are read through Parent, the model passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.ArtistBrowser;
using SearchMusic;
using jData.media;

namespace IxroVex
{
    public class MUSearchDataModel : BindableObject
    {
        /// <summary>
        /// Item found by the last selection; each new proposal request resets it to null, and it is
        /// read through SearchedItem.
        /// </summary>
        private MusicUniverseBaseItem _searchedItem;

        public MUSearchDataModel(MusicUniverseDataModel dm)
        {
            Parent = dm;
            SearchProposalTypeProvider = new MusicUniverse_SearchProposalTypeProvider();
        }

        public MusicUniverseDataModel Parent { get; private set; }

        public MusicUniverse_SearchProposalTypeProvider SearchProposalTypeProvider { get; private set; }
        public int SearchMaxCount { get; set; }

        /// <summary>
        /// Builds a new list on every read, holding each MusicUniverseItemSize value except points,
        /// in the order Enum.GetValues returns them.
        /// </summary>
        public List<MusicUniverseItemSize> ItemSize_SearchSource
        {
            get
            {
                List<MusicUniverseItemSize> values = new List<MusicUniverseItemSize>();

                foreach (MusicUniverseItemSize itm in Enum.GetValues(typeof(MusicUniverseItemSize)))
                {
                    if (itm != MusicUniverseItemSize.points) values.Add(itm);
                }

                return values;
            }
        }

        #region Searching

        public MusicUniverseBaseItem SearchedItem
        {
            get
            {
                return _searchedItem;
            }

        }

        public void SearchProposalSelectionDone(SearchProposalItem selectedSearchProposalItem)
        {
           
            // Only the artist and track branches assign this, so the shared zoom-and-center step
            // below runs just for them; genres are centered inside their own branch.
            List<MUAlgorithmSuportingPoints> spList = null; 

            if (selectedSearchProposalItem != null)
            {
              

                //Display artist core
                if (selectedSearchProposalItem is ArtistProposal)
                {
                    ArtistProposal artistProposal = selectedSearchProposalItem as ArtistProposal;
                    // FirstOrDefault leaves _searchedItem null when no artist has the proposal's
                    // UId, which skips the centering below.
                    _searchedItem = Parent.ArtistsSectionDataModel.SearchSource.FirstOrDefault(itm => itm.UId == artistProposal.ArtistUid);


                    spList = Parent.ArtistsSectionDataModel.SuportingPointsListForItemVisibility;

                }


                //Display genre core
                else if (selectedSearchProposalItem is GenreProposal)
                {
                    GenreProposal genreProposal = selectedSearchProposalItem as GenreProposal;

                    // Genres are matched by their text against the proposal's display text, not by
                    // UId.
                    _searchedItem = Parent.GenresSectionDataModel.GenreList.FirstOrDefault(itm => itm.Text == genreProposal.SearchProposal_DisplayText);
                    if (_searchedItem is MusicUniverseGenreItemData)
                    {
                        // The factor is one divided by the genre's initial height, then halved,
                        // and is passed as the zoom value when centering.
                        double factor = 1 / ((_searchedItem as MusicUniverseGenreItemData).InitalHeight) / 2;
                        Parent.MoveItemToCenter(_searchedItem, factor);
                    }
                }


                    //Display Track core
                else if (selectedSearchProposalItem is ArtistTrackProposal)
                {
                    ArtistTrackProposal trackProposal = selectedSearchProposalItem as ArtistTrackProposal;
                    
                    
                    _searchedItem = Parent.TracksSectionDataModel.SearchSource.FirstOrDefault(itm => itm.UId == trackProposal.TrackUid);

                    spList = Parent.TracksSectionDataModel.SuportingPointsListForItemVisibility;

                }


                if (_searchedItem != null && spList != null)
                {
                    double zoomValue = Parent.CalculateZoomValue(spList, _searchedItem, 0);
                    // Any zoom other than 1 also switches the item to the medium4 size before it
                    // is moved.
                    if (zoomValue != 1f)
                    {
                        _searchedItem.ItemSize = MusicUniverseItemSize.medium4;
                    }

                    Parent.MoveItemToCenter(_searchedItem, zoomValue);
                }

                // Runs for every non-null proposal, even when no matching item was found.
                TormeraConcept.setNewTormeraConcept(selectedSearchProposalItem.getTormeraConcept());
            }



        }

        public SearchProposalResults SearchProposalDelegate(string prefixString, int limit, SearchMusic.Proposals requestTypes, bool includeEnteredTextInToResults = true)
        {
            // A new typing round invalidates any earlier selection.
            _searchedItem = null;
            SearchProposalResults result = new SearchProposalResults();

            // Artists and tracks are offered only while their debug switches are on; genres depend
            // on the requested flags alone.
            if ((requestTypes & Proposals.Artists) == Proposals.Artists && Parent.DebugDataModel.IsShowArtists == true)
            {
                IEnumerable<MusicUniverseBaseItem> suggestedArtists = Search(Parent.ArtistsSectionDataModel.SearchSource, prefixString, limit);
                foreach (MusicUniverseBaseItem item in suggestedArtists)
                {
                    Artist artist = new Artist();
                    artist.artistUID = item.UId;
                    artist.artist = item.Text;
                    artist.itemID = item.Id;

                    result.artists.Add(artist);
                }


                if (suggestedArtists != null && suggestedArtists.Count() > 0)
                {
                    // The first suggestion, which is the exact match when one exists, drives
                    // autocomplete: for prefix "bea" and item "Beatles" the suffix is "tles", in
                    // the item's own casing.
                    result.autocompleteItem = suggestedArtists.ToList()[0].Id;
                    result.autocompleteSuffix = suggestedArtists.ToList()[0].Text.Remove(0, prefixString.Length);
                }
            }

            if ((requestTypes & Proposals.Genres) == Proposals.Genres)
            {
                foreach (MusicUniverseBaseItem item in Search(Parent.GenresSectionDataModel.GenreList, prefixString, limit))
                {
                    Genre genre = new Genre();
                    genre.genreUID = item.UId;
                    genre.genre = item.Text;
                    result.genres.Add(genre);
                }
            }

            if ((requestTypes & Proposals.Tracks) == Proposals.Tracks && Parent.DebugDataModel.IsShowTracks == true)
            {
                foreach (MusicUniverseBaseItem item in Search(Parent.TracksSectionDataModel.SearchSource, prefixString, limit))
                {
                    Track track = new Track();
                    track.trackUID = item.UId;
                    track.title = item.Text;
                    result.tracks.Add(track);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a case-insensitive exact match first, if there is one, followed by up to
        /// maxCount prefix matches in source order, so the result can hold maxCount + 1 items.
        /// </summary>
        private IEnumerable<MusicUniverseBaseItem> Search(List<MusicUniverseBaseItem> source, string searchTxt, int maxCount)
        {

            List<MusicUniverseBaseItem> result = new List<MusicUniverseBaseItem>();

            MusicUniverseBaseItem exactMatch =
               source.Find(itm => string.Compare(itm.Text, searchTxt,
                   StringComparison.InvariantCultureIgnoreCase) == 0);

            if (exactMatch != null)
            {
                result.Add(exactMatch);

                // The exact match is excluded by UId so it is not listed twice.
                result.AddRange((from itm in source
                         where itm.Text.StartsWith(searchTxt,StringComparison.InvariantCultureIgnoreCase) == true && exactMatch.UId != itm.UId
                         select itm).Take(maxCount));
            }
            else
            {
                result.AddRange((from itm in source
                                 where itm.Text.StartsWith(searchTxt, StringComparison.InvariantCultureIgnoreCase) == true
                                 select itm).Take(maxCount));
            }

            return result;
        }
        #endregion


    }
}
