/*
 * Models the item the user is currently focused on (a search term, artist, genre, radio station,
 * artist track or compilation) as a small class hierarchy whose up to three string values decide
 * equality. A static CurrentTormeraConcept holds the active one and falls back to a shared
 * OtherUncoupled instance on null. Setting an artist concept also moves its name to the front of
 * lastUsedArtists, which init and save read from and store in the common config as
 * newline-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.ArtistBrowser;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    public class TormeraConcept
    {
        /// <summary>
        /// Fallback for CurrentTormeraConcept, so the current concept is never null after a reset
        /// or a null assignment.
        /// </summary>
        private static TormeraConcept emptyConcept= new TormeraConcept(ConceptTypes.OtherUncoupled); 

        public static TormeraConcept CurrentTormeraConcept { get; 
            private set; }
        public static TormeraConcept EmptyStringConcept { get; private set; }

        /// <summary>
        /// Most recent first, at most ten entries after any cleanup, and names are unique when
        /// added through setNewTormeraConcept.
        /// </summary>
        public static List<string> lastUsedArtists = new List<string>();
        
        static TormeraConcept()
        {
            // Static field initializers run before this body, so emptyConcept is already built
            // here.
            CurrentTormeraConcept = emptyConcept;
            // A search term concept with empty text, created once and shared.
            EmptyStringConcept = new TormeraConcept_SearchTerm(string.Empty);
        }

        public static void init(ITormeraConfig config)
        {
            loadLastUsedArtists(config);
        }

        public static void save(ITormeraConfig config)
        {
            saveLastUsedArtists(config);
        }

        protected TormeraConcept(ConceptTypes type, String value1 = null, String value2 = null, String value3 = null)
        {
            this.ConceptType = type;
            this.value1 = value1;
            this.value2 = value2;
            this.value3 = value3;
        }

        public ConceptTypes ConceptType { get; private set; }

        private string value1;
        private string value2;
        private string value3;

        public bool isSameConcept(TormeraConcept other)
        {
            // Requires the same runtime class plus equal values; string.Compare treats two nulls
            // as equal. Example: two TormeraConcept_Genre objects with the same name and uid
            // match, while an Artist and a Genre with the same values do not.
            return other != null && this.GetType() == other.GetType() &&
                   string.Compare(this.value1, other.value1) == 0 && string.Compare(this.value2, other.value2) == 0 &&
                   string.Compare(this.value3, other.value3) == 0;
        }

        public static void setNewTormeraConcept(TormeraConcept newConcept)
        {
            CurrentTormeraConcept = newConcept ?? emptyConcept;

            if (newConcept is TormeraConcept_Artist)
            {
                var artistName = (newConcept as TormeraConcept_Artist).ArtistName;
                // Remove drops the first existing occurrence before Insert puts the name at the
                // front; example: [A, B, C] then artist B gives [B, A, C].
                lastUsedArtists.Remove(artistName);
                lastUsedArtists.Insert(0, artistName);
                cleanupLastUsedArtists();
            }
        }

        public static void resetCurrentTormeraConcept()
        {
            setNewTormeraConcept(null);
        }

        public override string ToString()
        {
            return "TormeraConcept type=" + ConceptType.ToString() + " value1=" + value1 + " value2=" + value2 + " value3=" + value3;
        }

        #region config

        public static void loadLastUsedArtists(ITormeraConfig config)
        {
            lastUsedArtists.Clear();
            // Split on '\n' and drop empty entries, so "A\n\nB\n" gives [A, B] and an empty stored
            // string gives an empty list; duplicates are kept.
            string[] storedArtists = config.getCommonConfig().getLastUsedArtists().Split('\n');
            storedArtists = storedArtists.Where(s => !string.IsNullOrEmpty(s)).ToArray();
            lastUsedArtists.AddRange(storedArtists);
            cleanupLastUsedArtists();
        }

        public static void saveLastUsedArtists(ITormeraConfig config)
        {
            // Mirrors the load format; an empty list is stored as an empty string.
            string str = String.Join("\n", lastUsedArtists);
            config.getCommonConfig().setLastUsedArtists(str);
        }

        #endregion

        public static void cleanupLastUsedArtists()
        {
            //10 artist Conepts max according to UI spec
            if (lastUsedArtists.Count > 10)
            {
                // Example: with 13 entries, RemoveRange(10, 3) drops indices 10 to 12 and keeps
                // the ten most recent.
                lastUsedArtists.RemoveRange(10, lastUsedArtists.Count - 10);
            }
        }
    }

    public class TormeraConcept_SearchTerm : TormeraConcept
    {
        public TormeraConcept_SearchTerm(string text) : base(ConceptTypes.SearchTerm, value1: text)
        {
            this.SearchTerm = text;
        }

        public string SearchTerm { get; private set; }
    }

    public class TormeraConcept_Artist : TormeraConcept
    {
        public TormeraConcept_Artist(string name, string uid) : base(ConceptTypes.Artist, value1: name, value2: uid)
        {
            this.ArtistName = name;
            this.ArtistUid = uid;
        }

        public string ArtistName { get; private set; }

        public string ArtistUid { get; private set; }
    }

    public class TormeraConcept_Genre : TormeraConcept
    {
        public TormeraConcept_Genre(string name, string uid) : base(ConceptTypes.Genre, value1: name, value2: uid)
        {
            this.GenreName = name;
            this.GenreUid = uid;
        }

        public string GenreName { get; private set; }

        public string GenreUid { get; private set; }
    }

    public class TormeraConcept_RadioStation : TormeraConcept
    {
        private RTStreamItem streamItem;

        /// <summary>
        /// Only the stream UID becomes value1, so two station concepts with the same stream match
        /// in isSameConcept even if their names differ.
        /// </summary>
        public TormeraConcept_RadioStation(RTStreamItem streamItem) : base(ConceptTypes.RadioStation, value1: streamItem.StreamUID)
        {
            this.streamItem = streamItem;
        }

        public TormeraConcept_RadioStation(RadioStationProposal proposal) :
            base(ConceptTypes.RadioStation, value1: proposal.StreamUId)
        {
            streamItem = new RTStreamItem(proposal.StationUId, proposal.StreamUId, proposal.StationName);
        }

        public RTStreamItem getStreamItem()
        {
            return streamItem;
        }
    }
    
    public class TormeraConcept_ArtistTrack : TormeraConcept
    {
        private ArtistTrackProposal proposal;

        /// <summary>
        /// ArtistUid is not passed to the base, so equality rests on artist name, title and track
        /// UID only.
        /// </summary>
        public TormeraConcept_ArtistTrack(ArtistTrackProposal proposal) :
            base(ConceptTypes.ArtistTrack, value1: proposal.ArtistName, value2: proposal.TrackTitle, value3: proposal.TrackUid)
        {
            this.Artist = proposal.ArtistName;
            this.Title = proposal.TrackTitle;
            this.ArtistUid = proposal.ArtistUid;
            this.TrackUid = proposal.TrackUid;
        }

        public string Artist { get; private set; }

        public string Title { get; private set; }

        public string ArtistUid { get; private set; }

        public string TrackUid { get; private set; }

        /// <summary>
        /// Builds the proposal on first use and caches it: directly from this concept when TrackUid
        /// is non-empty, otherwise by a server lookup by artist and title. A null lookup result is
        /// not cached, so the next call looks it up again.
        /// </summary>
        public ArtistTrackProposal getProposal()
        {
            if (proposal == null)
            {
                if (!string.IsNullOrEmpty(TrackUid))
                {
                    proposal = new ArtistTrackProposal(this);
                }
                else
                {
                    proposal = SearchProposalItem.getArtistTrackProposalFromServer(Artist, Title);//sometimes track UID is empty
                }
            }

            return proposal;
        }
    }

    public class TormeraConcept_Compilation : TormeraConcept
    {
        /// <summary>
        /// Only the compilation's UID is compared in isSameConcept.
        /// </summary>
        public TormeraConcept_Compilation(CompilationProposal proposal) :
            base(ConceptTypes.Compilation, value1: proposal.getUid())
        {
            this.proposal = proposal;
        }

        public CompilationProposal getSourceProposal()
        {
            return proposal;
        }

        #region Private members

        private CompilationProposal proposal;

        #endregion
    }
}
