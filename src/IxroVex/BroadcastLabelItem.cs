/*
 * Turns a server list entry into a label item for navigation lists. tryCreateBroadcastLabelItem is
 * the only way in, because the constructor is private. The constructor sets the id, the navigation
 * data and a type taken from the entry's navigation target area. The factory then fills the text,
 * logo and pin state according to the concrete entry class. It returns null for anything that is
 * not a list entry, and for a label whose navigation target type fails validation.
 */
using BelsaTra.RSControls;
using System.Linq;
using IxroVex.Utils;
using SolneTor;
using jData.broadcast;
using jData;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    public class BroadcastLabelItem : ListItemBase
    {
        public enum LabelType
        {
            Unknown = 0,
            Radio,
            Podcast,
            TV
        }

        private BroadcastLabelItem(jData.ListItem listItem)
        {
            this.ItemID = listItem.itemID;
            // IsNavigable is simply whether the entry has a non-empty URL.
            this.IsNavigable = !string.IsNullOrEmpty(listItem.navigationURL);
            this.NavigationURL = listItem.navigationURL;
            this.Is_Pinnable = this.Is_Pinned = false;
            this.ShowAsButtonInTileModes = false;
            this.Logo = null;
            this.LogoHeight = 0;
            this.LogoWidth = 0;

            // The checks run in the order radio, podcast, TV, and the first match wins; no match
            // leaves Unknown.
            if(listItem.isNavigationTargetAreaRadio())
            {
                this.Type = LabelType.Radio;
            }
            else if (listItem.isNavigationTargetAreaPodcast())
            {
                this.Type = LabelType.Podcast;
            }
            else if (listItem.isNavigationTargetAreaTV())
            {
                this.Type = LabelType.TV;
            }
            else
            {
                this.Type = LabelType.Unknown;
            }          
        }
        
        public static BroadcastLabelItem tryCreateBroadcastLabelItem(object obj)
        {
            BroadcastLabelItem ret = null;

            jData.ListItem listItem = obj as jData.ListItem;
            if (listItem != null)
            {
                // The item is created before the class checks, so an entry of any other list entry
                // class is still returned, carrying only the constructor's values and no text.
                ret = new BroadcastLabelItem(listItem);

                if (listItem is jData.broadcast.Label) //single label
                {
                    jData.broadcast.Label labelListItem = listItem as jData.broadcast.Label;

                    if (ValidateJsonHelper.IsNavigationTargetTypeValid(labelListItem.navigationTargetType))
                    {
                        ret.Text = formatTextWithCount(labelListItem.text, labelListItem.count);
                        ret.Logo = new CachedServerImage(labelListItem.logo);
                        // Negative sizes from the server are clamped to 0; for example, h = -1
                        // gives LogoHeight 0.
                        ret.LogoHeight = (labelListItem.h >= 0) ? labelListItem.h : 0;
                        ret.LogoWidth = (labelListItem.w >= 0) ? labelListItem.w : 0;

                        // Any non-empty custom style turns the label into a button in tile modes;
                        // the style text itself is not used.
                        ret.ShowAsButtonInTileModes = !string.IsNullOrEmpty(labelListItem.customStyle);
                        // The label is pinnable whenever the server sends a pin value at all, and
                        // pinned only when that value is 1. A missing value counts as 0, so null
                        // gives both pinnable and pinned false.
                        ret.Is_Pinnable = labelListItem.isPinned.HasValue;
                        ret.Is_Pinned = 1 == (labelListItem.isPinned ?? 0); //if it has no value, assume 0
                    }
                    else
                    {
                        ret = null; //invalid Json response => ignore item
                    }
                }
                else if (listItem is jData.broadcast.tv.Genre) //this is actually the same as the Label, but Json doesn't decide that - this is not handled entirely fine
                {
                    jData.broadcast.tv.Genre genre = listItem as jData.broadcast.tv.Genre;

                    // Genre, date and channel entries skip target-type validation and keep the pin
                    // and button flags false from the constructor.
                    ret.Text = formatTextWithCount(genre.text, genre.count);
                    ret.Logo = new CachedServerImage(genre.logo);
                    ret.LogoHeight = (genre.h >= 0) ? genre.h : 0;
                    ret.LogoWidth = (genre.w >= 0) ? genre.w : 0;
                }
                else if (listItem is jData.broadcast.tv.Date) //YYYYMMDD from today to last 6 days
                {
                    jData.broadcast.tv.Date date = listItem as jData.broadcast.tv.Date;

                    // Dates get text only; Logo stays null and both sizes stay 0.
                    ret.Text = formatTextWithCount(date.text, date.count);
                }
                else if (listItem is jData.broadcast.tv.Channel) //a channel, e.g. ZDF or ARD
                {
                    jData.broadcast.tv.Channel channel = listItem as jData.broadcast.tv.Channel;
                    ret.Text = formatTextWithCount(channel.text, channel.count);
                    ret.Logo = new CachedServerImage(channel.logo);
                    ret.LogoHeight = (channel.h >= 0) ? channel.h : 0;
                    ret.LogoWidth = (channel.w >= 0) ? channel.w : 0;
                }
            }

            return ret;
        }             

        private static string formatTextWithCount(string text, int count)
        {
            // Zero or negative counts are left off: "News" with 0 gives "News", and with 12 gives
            // "News (12)".
            if (count <= 0)
            {
                return text;
            }

            return string.Format("{0} ({1})", text, count);
        }
        
        /// <summary>
        /// Set once in the constructor; the three is...Label helpers below just compare it.
        /// </summary>
        public LabelType Type { get; private set; }

        public bool isRadioLabel()
        {
            return Type == LabelType.Radio;
        }

        public bool isPodcastLabel()
        {
            return Type == LabelType.Podcast;
        }

        public bool isTVLabel()
        {
            return Type == LabelType.TV;
        }

        public int ItemID { get; private set; }
        public string Text { get; private set; }
        public CachedImageBase Logo { get; private set; }

        public bool IsNavigable { get; private set; }
        public string NavigationURL { get; private set; }

        public double LogoHeight { get; private set; }
        public double LogoWidth { get; private set; }
        
        public bool ShowAsButtonInTileModes { get; private set; }

        public bool Is_Pinnable { get; private set; }
        public bool Is_Pinned { get; private set; }
    }
}
