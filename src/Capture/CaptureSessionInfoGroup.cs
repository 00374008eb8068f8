/*
 * Groups session infos under one name, taken from the site passed to the constructor. The first
 * site added becomes MainSiteHint and is flagged IsMainInGroup. Every site, the first included, is
 * appended to AllSitesHints, and IsMultiGroup turns true once that list holds more than one.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace Capture
{
    public class CaptureSessionInfoGroup : BindableObject
    {
        public bool IsFiltered
        {
            get => isFiltered;
            set => SetAndNotify(ref isFiltered, value, nameof(IsFiltered));
        }

        public bool IsLastSelected
        {
            get => isLastSelected;
            set => SetAndNotify(ref isLastSelected, value, nameof(IsLastSelected));
        }

        public bool IsCurrentlyOpened
        {
            get => isCurrentlyOpened;
            set => SetAndNotify(ref isCurrentlyOpened, value, nameof(IsCurrentlyOpened));
        }

        public string GroupName { get; protected set; }
        public CaptureSessionInfo MainSiteHint { get; protected set; }
        public List<CaptureSessionInfo> AllSitesHints { get; protected set; } = new List<CaptureSessionInfo>();
        public bool IsMultiGroup => AllSitesHints.Count > 1;

        private bool isFiltered = true;
        private bool isLastSelected;
        private bool isCurrentlyOpened;

        public CaptureSessionInfoGroup(CaptureSessionInfo site)
        {
            GroupName = site.GroupName;
            AddSiteHintIntoGroup(site);
        }

        public CaptureSessionInfo GetSiteHintFromGroupBySourcekey(string sourceKey)
        {
            foreach (var siteHint in AllSitesHints)
            {
                // Uses exact, case-sensitive matching. The first site with the key wins, and null
                // is returned when none matches.
                if (siteHint.SiteSourceKey.Equals(sourceKey))
                    return siteHint;
            }

            return null;
        }

        public void AddSiteHintIntoGroup(CaptureSessionInfo site)
        {
            // Later sites neither replace the main one nor are checked against GroupName or for
            // duplicates.
            if (MainSiteHint == null)
            {
                MainSiteHint = site;
                MainSiteHint.IsMainInGroup = true;
            }            

            AllSitesHints.Add(site);
        }
    }
}
