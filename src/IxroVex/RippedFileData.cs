using System;

namespace IxroVex
{
    /// <summary>
    /// Everything known about one ripped track, from its begin event to the finished file: stream
    /// and station, the tags the server reported, the file and its cut, and the media-load (wish)
    /// item it fulfils. It travels from the ripping thread to the post-processing queue and into
    /// the song history.
    /// </summary>
    public class RippedFileData
    {
        public string originalTormeraID;
        public string stationName;
        public string webUrl;
        public int bitrateInKbps;
        public bool isAutomatic;
        public bool isRippedWish;
        public bool isFromPerfectCutStation;
        public int streamId;
        public string streamUId;
        public string songId;
        public string trackOccurrenceUID;
        public string medialoadItemId;
        public string medialoadItemWishlistUid;
        public string rippedFileArtist = string.Empty;
        public string rippedFileTitle = string.Empty;
        public string rippingGenre;

        public DateTime recStartTime;
        public DateTime recEndTime;

        public string rippedFilePath;
        public int songLengthInSeconds;
        public string audioCutterTrackID;

        public bool isContinuousRip;
        public bool enableReportFinishedFileToJobManager = true;
        public bool isDownloadingFromHistoryList;

        /// <summary>Begin and end of the final cut in the raw file, in bytes (-1 unknown).</summary>
        public long beginTrack_ = -1;
        public long endTrack_ = -1;
        public int beginMissingMiliSec;
        public int endMissingMiliSec;
        public ECutQuality trackCutQuality = ECutQuality.Undefined;

        /// <summary>Fade in/out in milliseconds applied by the final cut.</summary>
        public int fadeBeginMilliSec { get; private set; }
        public int fadeEndMilliSec { get; private set; }

        public void setFadingBeginEnd(int beginFade, int endFade)
        {
            fadeBeginMilliSec = Math.Max(0, beginFade);
            fadeEndMilliSec = Math.Max(0, endFade);
        }

        public string logSongAndStream()
        {
            return string.Format("SongId={0} '{1} - {2}' streamUID={3}", songId, rippedFileArtist, rippedFileTitle, streamUId);
        }
    }
}
