/*
 * Builds a history entry from a ripped file's data. It copies artist, title, path, length, stream
 * and song identifiers into the HistoryTrack properties and keeps the source RippedFileData for
 * later use. Every entry built here is marked savable and realigned.
 */
using SolneTor;

namespace IxroVex
{
    public class HistoryItemWithAutoRipFileProperties : HistoryTrack
    {
        public RippedFileData rippedFileData { get; private set; }

        public HistoryItemWithAutoRipFileProperties(RippedFileData rippedFileData, bool onlyListening)
        {
            this.rippedFileData = rippedFileData;

            Artist = rippedFileData.rippedFileArtist;
            Title = rippedFileData.rippedFileTitle;
            FilePath = rippedFileData.rippedFilePath;
            // PlayOnly comes from the caller, not from the ripped data.
            PlayOnly = onlyListening;
            this.Length = rippedFileData.songLengthInSeconds;

            // This also sets IsContinousRecording, because the two properties share one backing
            // field.
            IstrackFromContinuousRipping = rippedFileData.isContinuousRip;
            if (rippedFileData.isContinuousRip)
            {
                HasRealignment = true;
            }
            StreamUID = rippedFileData.streamUId;
            Start_Time = rippedFileData.recStartTime;
            SongUID = rippedFileData.songId;
            TrackOccurrenceUID = rippedFileData.trackOccurrenceUID;
            IsSavable = true;

            HasRealignment = true;
        }
    }
}
