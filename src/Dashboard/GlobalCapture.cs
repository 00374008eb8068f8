/*
 * Models capture entries for the dashboard. A GlobalCaptureItem gathers the sites that share one
 * group name and wraps each in a GlobalSiteSessionInfo that points back to it. A
 * GlobalCaptureMethodItem wraps one capture method. An item is created from its first site, and
 * further sites join only through checkAddSite, which rejects other groups and repeated source
 * keys. Both list item types are marked not selectable.
 */
using IxroVex;
using Capture;
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;

namespace Dashboard
{
    public class GlobalCaptureItem : GlobalItem
    {
        /// <summary>
        /// IsSpotify compares the group name against this value exactly, case included.
        /// </summary>
        public static readonly string SpotifyGroupName = "Spotify";

        public enum ItemType
        {
            AllMethods,
            LastMethod,
            NoMethod,
        }

        public GlobalCaptureItem(SiteSessionInfo site, bool isMusic, ItemType type)
        {
            Type = type;
            IsMusic = isMusic;
            GroupName = site.GroupName;
            Sites = new List<GlobalSiteSessionInfo>();

            IsSelectable = false;

            // The first site is added directly, without the checks in checkAddSite, so a new item
            // always holds one site.
            addSite(site);
        }

        public ItemType Type
        {
            get;
            private set;
        }

        public bool IsMusic
        {
            get;
            private set;
        }

        public string GroupName
        {
            get;
            private set;
        }

        public List<GlobalSiteSessionInfo> Sites
        {
            get;
            private set;
        }

        public bool HasOneSite => Sites.Count == 1;
        /// <summary>
        /// FirstSite is null only when Sites is empty, which the constructor rules out unless the
        /// exposed list is cleared from outside.
        /// </summary>
        public GlobalSiteSessionInfo FirstSite => Sites.Count > 0 ? Sites[0] : null;

        /// <summary>
        /// Example: an item of group "Spotify" holds source key A. A Spotify site with key B is
        /// added and the call returns true, leaving two sites. Key A again, or a site of any other
        /// group, returns false and changes nothing.
        /// </summary>
        public bool checkAddSite(SiteSessionInfo site)
        {
            if (!site.GroupName.Equals(GroupName))
                return false;

            if (Sites.Any(s => s.Site.SiteSourceKey.Equals(site.SiteSourceKey)))
                return false;

            addSite(site);
            return true;
        }

        private void addSite(SiteSessionInfo site)
        {
            // Each wrapper takes this item's IsMusic rather than a value of its own.
            Sites.Add(new GlobalSiteSessionInfo(site, IsMusic, this));
        }

        public bool IsSpotify
        {
            get { return GroupName.Equals(SpotifyGroupName); }
        }
    }

    public class GlobalSiteSessionInfo
    {
        public GlobalSiteSessionInfo(SiteSessionInfo site, bool isMusic, GlobalCaptureItem parentItem)
        {
            Site = site;
            IsMusic = isMusic;
            ParentItem = parentItem;
        }

        public SiteSessionInfo Site
        {
            get;
            private set;
        }

        public bool IsMusic
        {
            get;
            private set;
        }

        public GlobalCaptureItem ParentItem
        {
            get;
            private set;
        }
    }

    public class GlobalCaptureMethodItem : GlobalItem
    {
        public GlobalCaptureMethodItem(CaptureSessionInfo method, bool isMusic)
        {
            Method = method;
            IsMusic = isMusic;

            IsSelectable = false;
        }

        public CaptureSessionInfo Method
        {
            get;
            private set;
        }

        public bool IsMusic
        {
            get;
            private set;
        }
    }
}
