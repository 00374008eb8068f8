/*
 * Builds a bindable view of one TV source group in one country from server data. It records the
 * access levels the server offers and the group's channel names. The highest level the user chose
 * to show comes from TvGroupsUserSettings, and setMaxLevel writes it back. The ShowContent_*
 * properties turn that level into 1/0 flags per level.
 */
using ManagedConfig;
using BelsaTra.Utils;
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxroVex
{
    public class TvGroupAvailabilities : ManagedInterfaces.BindableObject
    {
        public string ChannelGroupName { get; private set; }
        public string AllChannelsNames { get; private set; }

        public string sourceUid = string.Empty;
        public List<string> channels = new List<string>();
        public HashSet<TvGroupLevels> levels = new HashSet<TvGroupLevels>();
        public TvGroupLevels maxLevelShown { get; private set; }

        public string countryCode = string.Empty;

        public TvGroupAvailabilities(string countryCode, string sourceUid, IEnumerable levelsFromServer, IEnumerable channelsFromServer)
        {
            this.countryCode = countryCode;
            this.sourceUid = sourceUid;

            // Falls back to TvGroupsUserSettings.DEFAULT_LEVEL when nothing is saved for this
            // country and source.
            maxLevelShown = TvGroupsUserSettings.Instance.getMaxAllowedLevel(countryCode, sourceUid);

            if (levelsFromServer != null)
            {
                TvGroupLevels tvgl;
                foreach (object element in levelsFromServer)
                {
                    // Parsing ignores case. Non-string elements become null and fail to parse, and
                    // unknown names are skipped.
                    if (Enum.TryParse<TvGroupLevels>(element as string, true, out tvgl))
                        levels.Add(tvgl);
                }
            }
            if (channelsFromServer != null)
            {
                foreach (object element in channelsFromServer)
                {
                    // Non-string elements are added as null entries.
                    channels.Add(element as string);
                }
            }

            // A single channel names the group itself. With zero or several channels, the source
            // uid is the name and the channel names are joined with ", ".
            if (channels.Count == 1)
            {
                ChannelGroupName = channels[0];
                AllChannelsNames = "";
            }
            else
            {
                ChannelGroupName = sourceUid;
                AllChannelsNames = string.Join(", ", channels);
            }
        }

        public bool HasLevel_Free { get { return levels.Contains(TvGroupLevels.free); } }
        public bool HasLevel_Login { get { return levels.Contains(TvGroupLevels.login); } }
        public bool HasLevel_Subscription { get { return levels.Contains(TvGroupLevels.subscription); } }
        public bool HasLevel_SinglePay { get { return levels.Contains(TvGroupLevels.singlepay); } }

        /// <summary>
        /// Each flag compares underlying enum values, so it is 1 for every level at or below the
        /// shown maximum.
        /// </summary>
        public int ShowContent_Free { get { return maxLevelShown >= TvGroupLevels.free ? 1 : 0; } }
        public int ShowContent_Login { get { return maxLevelShown >= TvGroupLevels.login ? 1 : 0; } }
        public int ShowContent_Subscription { get { return maxLevelShown >= TvGroupLevels.subscription ? 1 : 0; } }
        public int ShowContent_SinglePay { get { return maxLevelShown >= TvGroupLevels.singlepay ? 1 : 0; } }

        public void setMaxLevel(TvGroupLevels level)
        {
            maxLevelShown = level;
            TvGroupsUserSettings.Instance.setMaxAllowedLevel(countryCode, sourceUid, level);
            // The four flags are derived from maxLevelShown, so all of them are re-notified.
            Notify("ShowContent_Free");
            Notify("ShowContent_Login");
            Notify("ShowContent_Subscription");
            Notify("ShowContent_SinglePay");
        }

        public TvGroupLevels onSwitchMaxLevelOnOff(TvGroupLevels level)
        {
            // Only computes the new level and does not store it. Non-positive levels come back
            // unchanged. Otherwise, a level already shown drops one below it, and a level not yet
            // shown is returned as is. Example: level value 2 with max 2 gives 1; with max 1 it
            // gives 2.
            return (int)level <= 0 ? level : (maxLevelShown >= level ? (level - 1) : level);
        }
    }
}
