/*
 * Subtitle search with a result limit, download of one chosen result, and synchronization
 * reporting to a progress item, plus Stop.
 */
using System.Collections.Generic;
using MOP;
using ManagedInterfaces;

namespace IxroVex
{
    public interface ISubtitlesAutotagger
    {
        List<SubtitleSearchResult> Search(MovieAutotaggingSearchInput searchInput, int limit);
        SubtitleDownloadResult Download(SubtitleSearchResult subtitle);

        void Synchronize(SubtitleSyncInfo syncInfo, IMoProgressItem progress);
        void Stop();
    }
}
