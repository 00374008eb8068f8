/*
 * Keeps one shared instance that caches the current wishes, both as the full WishItem list and
 * split by kind into artist, album and track BaseWish lists. updateAllWishes replaces all four
 * collections in one pass, and the Retrieve methods hand back the stored lists, so a list fetched
 * earlier keeps the contents it had before the next update. IsDisplayingOwnTracks combines a
 * machine flag with a setting in CMusicFinderConfig.
 */
using System.Collections.Generic;
using System.Linq;
using Wishlist;
using ManagedConfig;
using ManagedInterfaces;
using System.Collections;

namespace IxroVex
{
    public class WishInformation : BindableObject
    {
        public static WishInformation Instance { get; private set; }
        static WishInformation()
        {
            Instance = new WishInformation();
        }

        public bool IsDisplayingOwnTracks
        {
            get {
                // The getter is true whenever IsStashPC is true, whatever the setting holds, so on
                // such a machine setting false changes the stored setting but not what this
                // property reads.
                return TormeraInfo.Instance.IsStashPC || CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked;
            }
            set
            {
                // The setting is written and the change raised only when the value really differs,
                // so repeated assignments of the same value raise no notification.
                if (CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked != value)
                {
                    CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked = value;
                    Notify(nameof(IsDisplayingOwnTracks));
                }
            }
        }

        private bool showTextOnFulFillmentStateBtn = true;
        public bool ShowTextOnFulFillmentStateBtn
        {
            get
            {
                return showTextOnFulFillmentStateBtn;
            }
            set
            {
                SetAndNotify(ref showTextOnFulFillmentStateBtn, value, nameof(ShowTextOnFulFillmentStateBtn));
            }
        }
       
        IList<BaseWish>                         AllWishedArtists = new List<BaseWish>();
        public IList<BaseWish> RetrieveWishedArtists()
        {
            return AllWishedArtists;
        }

        IList<BaseWish>                         AllWishedAlbums = new List<BaseWish>();
        public IList<BaseWish> RetrieveWishedAlbums()
        {
            return AllWishedAlbums;
        }

        IList<BaseWish>                         AllWishedTracks = new List<BaseWish>();
        public IList<BaseWish> RetrieveWishedTracks()
        {
            return AllWishedTracks;
        }

        /// <summary>
        /// Builds a new list on every call, with all album wishes first and then all artist wishes,
        /// so callers can change it without touching the cached lists.
        /// </summary>
        public IList<BaseWish> RetrieveWishedArtists_and_Albums()
        {
            List<BaseWish> listWishAlbums = new List<BaseWish>();
            listWishAlbums.AddRange(AllWishedAlbums);
            listWishAlbums.AddRange(AllWishedArtists);
            return listWishAlbums;
        }

        List<WishItem>  currentWishItems = new List<WishItem>();
        public IList<WishItem> RetrieveAllWishedItems()
        {
            return currentWishItems;
        }

        /// <summary>
        /// wishes is enumerated twice, once by ToList and once by the loop. A WishItem of any type
        /// other than the three below stays in currentWishItems but lands in none of the split
        /// lists.
        /// </summary>
        public void updateAllWishes(IEnumerable<WishItem> wishes)
        {
            currentWishItems = wishes.ToList();            

            List<BaseWish>      artistWishes    = new List<BaseWish>();
            List<BaseWish>      albumWishes     = new List<BaseWish>();
            List<BaseWish>      trackWishes     = new List<BaseWish>();

            foreach(WishItem wish in wishes)
            {
                if (wish is Artist_WishItemDataModel)
                    artistWishes.Add(wish.convert2BaseWish());
                else if (wish is Track_WishItemDataModel)
                    trackWishes.Add(wish.convert2BaseWish());                
                else if (wish is Album_WishItemDataModel)
                    albumWishes.Add(wish.convert2BaseWish());
            }

            // New lists are assigned rather than the old ones cleared, so a list a caller got from
            // a Retrieve method before this call keeps its old contents.
            AllWishedArtists    = artistWishes;
            AllWishedAlbums     = albumWishes;
            AllWishedTracks     = trackWishes;
        }
    }
}
