using System;

namespace SolneTor
{
    /// <summary>
    /// The data of one item handed to the post-processing queue: where it comes from, the file it
    /// is in now, its tags and the search data that found it. The queue's jobs write their results
    /// (a new file path, tags) back into it.
    /// </summary>
    public class TormeraItemData
    {
        /// <summary>
        /// Tags written into the finished file.
        /// </summary>
        public class FileTagsData
        {
            public string artist = string.Empty;
            public string FILETAGSDATA_pureTitle = string.Empty;
            public string album = string.Empty;
            public string genre = string.Empty;
            public string trackNumber = string.Empty;
            public string year = string.Empty;
            public string pictureFilePath = string.Empty;
        }

        /// <summary>
        /// What the server knows of the item (the clip found by a search).
        /// </summary>
        public class SearchData
        {
            public string clipUID = string.Empty;
        }

        public TormeraItemData(SourceType source)
        {
            Source = source;
        }

        /// <summary>
        /// A radio track: file, artist, title and station come from the ripper's data.
        /// </summary>
        public TormeraItemData(IxroVex.RippedFileData rippedFileData) : this(SourceType.Radio)
        {
            if (rippedFileData != null)
            {
                originalFilePath = currentFilePath = rippedFileData.rippedFilePath ?? string.Empty;
                fileTagsData.artist = rippedFileData.rippedFileArtist ?? string.Empty;
                fileTagsData.FILETAGSDATA_pureTitle = rippedFileData.rippedFileTitle ?? string.Empty;
                fileTagsData.album = rippedFileData.stationName ?? string.Empty;
                DescriptionInPPQ = fileTagsData.artist + " - " + fileTagsData.FILETAGSDATA_pureTitle;
            }
        }

        public SourceType Source { get; private set; }

        public string originalFilePath = string.Empty;
        public string currentFilePath = string.Empty;

        /// <summary>
        /// Set for the place holder the radio shows in the queue while a track is still recorded.
        /// </summary>
        public bool isFakeAutoripItem;

        public FileTagsData fileTagsData = new FileTagsData();
        public SearchData searchData = new SearchData();

        private string descriptionInPPQ = string.Empty;

        /// <summary>
        /// The text the queue shows for the item; falls back to the file name.
        /// </summary>
        public string DescriptionInPPQ
        {
            get
            {
                if (!string.IsNullOrEmpty(descriptionInPPQ))
                    return descriptionInPPQ;
                return string.IsNullOrEmpty(currentFilePath) ? string.Empty : System.IO.Path.GetFileName(currentFilePath);
            }
            set { descriptionInPPQ = value ?? string.Empty; }
        }
    }
}
