/*
 * Names the source keys that have special meaning and tests whether a given key is one of them.
 */
using System;
using System.Linq;

namespace Capture
{
    public static class SpecialSiteHintSourceKey
    {
        public const string OtherSourceThroughSoundcard = "OtherSourcethroughSoundcard";
        public const string DownloadWhilePlaying = "DownloadWhilePlaying";
        public const string ContinuousRecording = "ContinuousRecording";
        public const string AdaptiveStreaming = "AdaptiveStreaming";
        public const string AdaptiveStreamingOnTVTab = "AdaptiveStreamingOnTVTab";
        public const string SplitVideosIntoFiles = "SplitVideosIntoFiles";
        public const string ListViewedVideos = "ListViewedVideos";
        public const string LiveStreaming = "LiveStreaming";

        /// <summary>
        /// Lists every constant above once, so a new key must be added both as a constant and here
        /// for IsAnyOfSpecialSiteHintSourceKeys to recognize it.
        /// </summary>
        public static readonly string[] SpecialSiteHintSourceKeys = new []
        {
            OtherSourceThroughSoundcard,
            DownloadWhilePlaying,
            ContinuousRecording,
            AdaptiveStreaming,
            AdaptiveStreamingOnTVTab,
            SplitVideosIntoFiles,
            ListViewedVideos,
            LiveStreaming
        };

        public static bool IsAnyOfSpecialSiteHintSourceKeys(string siteHintSourceKey)
        {
            // Matching uses exact, case-sensitive string equality, so the spelling of each value
            // counts, and null returns false.
            return SpecialSiteHintSourceKeys.Contains(siteHintSourceKey);
        }

    }
}
