/*
 * Holds the settings of one wishlist fulfillment job as bindable properties: the media type,
 * whether the radio and music-search sources are used, per-track and per-artist caps, whether the
 * music collection is counted, the artist selection strategy and auto-stop. Each setter goes
 * through SetAndNotify.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using BindableObject = ManagedInterfaces.BindableObject;

namespace IxroVex
{
    public class WishlistFulfillmentJobParameters : BindableObject
    {
        /// <summary>
        /// Starts at the enum's default value until a job is read from the server.
        /// </summary>
        private MediaTypes fulfillmentMediaType;

        public MediaTypes FulfillmentMediaType
        {
            get { return fulfillmentMediaType; }
            set { SetAndNotify(ref fulfillmentMediaType, value); }
        }

        public bool UseRadioSource
        {
            get { return useRadioSource; }
            set { SetAndNotify(ref useRadioSource, value); }
        }
        private bool useRadioSource = true;

        public bool UseSearchMusicSource
        {
            get { return useSearchMusicSource; }
            set { SetAndNotify(ref useSearchMusicSource, value); }
        }
        private bool useSearchMusicSource = true;

        /// <summary>
        /// The caps are kept as strings. WishlistItem writes the empty string here when the server
        /// value is not an integer.
        /// </summary>
        public string MaxVersionsPerTrack
        {
            get { return maxVersionsPerTrack; }
            set { SetAndNotify(ref maxVersionsPerTrack, value); }
        }
        private string maxVersionsPerTrack = "3";

        public bool CountingMusicCollection
        {
            get { return countingMusicCollection; }
            set { SetAndNotify(ref countingMusicCollection, value); }
        }
        private bool countingMusicCollection = true;
        
        /// <summary>
        /// Starts at the enum's default value; WishlistItem maps unrecognized server strategies to
        /// LoadEverything.
        /// </summary>
        private ArtistWishesSelectionType artistWishesSelection;
        public ArtistWishesSelectionType ArtistWishesSelection
        {
            get { return artistWishesSelection; }
            set { SetAndNotify(ref artistWishesSelection, value); }
        }

        public string MaxTracksPerArtist
        {
            get { return maxTracksPerArtist; }
            set { SetAndNotify(ref maxTracksPerArtist, value); }
        }
        private string maxTracksPerArtist = "50";

        public bool AutoStopIfFulfilled
        {
            get { return autoStopIfFulfilled; }
            set { SetAndNotify(ref autoStopIfFulfilled, value); }
        }
        /// <summary>
        /// WishlistItem sets this to the inverse of the job's
        /// keepRunningEvenIfAllWishesAreFulfilled.
        /// </summary>
        private bool autoStopIfFulfilled = true;
    }
}
