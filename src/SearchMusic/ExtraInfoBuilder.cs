/*
 * Gathers extra details for one search result (lyrics, album, genre, year, bitrate and a picture),
 * then writes them back in one step. The constructor marks the result as loading. The caller then
 * fills the properties, picks a picture source, sets Success and calls
 * StoreExtraInfoIntoSearchResult, which copies only values that were actually provided and ends
 * the loading state. A local picture path takes precedence over downloaded bytes.
 */
namespace SearchMusic
{
    using System;
    using System.IO;
    using System.Net;
    using System.Windows.Media.Imaging;

    using BelsaTra.Utils;

    public class ExtraInfoBuilder
    {
        public SearchResultData SearchResult { get; private set; }
        public SearchAlbumData SelectedAlbum { get; private set; }
        public bool Success { get; set; }

        private string picturePath;
        private byte[] pictureBytes;
        
        public string Lyrics { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public int Bitrate { get; set; }

        /// <summary>
        /// The loading flags change at once, so the result shows as loading until
        /// StoreExtraInfoIntoSearchResult runs. The empty and zero defaults mark fields as not
        /// provided, so fields the caller never set do not overwrite existing data.
        /// </summary>
        public ExtraInfoBuilder(SearchResultData searchResult, SearchAlbumData selectedAlbum)
        {
            this.SearchResult = searchResult;
            this.SelectedAlbum = selectedAlbum;
            searchResult.IsExtraInfoLoading = true;
            searchResult.HasExtraInfoLoaded = false;

            this.Lyrics = string.Empty;
            this.Album = string.Empty;
            this.Genre = string.Empty;
            this.Year = 0;
            this.Bitrate = 0;

            this.Success = false;
        }

        public void SetPictureFromLocalPath(string picturePath)
        {
			this.picturePath = picturePath;
        }

        /// <summary>
        /// The download is synchronous and blocks the calling thread. Only WebException is caught
        /// and logged; then the bytes are cleared so no picture is built from them. A null or empty
        /// URL also clears them.
        /// </summary>
        public void SetPictureFromURL(string pictureURL)
        {
            if(string.IsNullOrEmpty(pictureURL))
            {
                this.pictureBytes = null;
                return;
            }
            try
            {
                var webClient = new WebClient();
                this.pictureBytes = webClient.DownloadData(pictureURL);
            }
            catch (WebException ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARN, "[ExtraInfoBuilder] Failed to download thumbnail: " + ex.Message);
                this.pictureBytes = null;
            }
        }
        
        /// <summary>
        /// Must be called to end the loading state. When Success is false, no value is copied and
        /// only the two flags change. HasExtraInfoLoaded simply mirrors Success.
        /// </summary>
        public void StoreExtraInfoIntoSearchResult()
        {
            Logger.Instance().WriteLog(LogLevels.DEBUG, "[ExtraInfoBuilder] Setting extra info: success=" + this.Success);
            if(this.Success)
            {
                if(!string.IsNullOrEmpty(this.Lyrics))
                {
                    this.SearchResult.Lyrics = this.Lyrics;
                }
                if(!string.IsNullOrEmpty(this.Album))
                {
                    this.SearchResult.Album = this.Album;
                }
                if (!string.IsNullOrEmpty(this.Genre))
                {
                    this.SearchResult.Genre = this.Genre;
                }
                // A year or bitrate of zero or less counts as unknown and keeps the existing
                // value, as an empty string does for the text fields.
                if (this.Year > 0)
                {
                    this.SearchResult.Year = this.Year;
                }
                if (this.Bitrate > 0)
                {
                    this.SearchResult.Bitrate = this.Bitrate;
                }
                this.BuildAndSetImage();
            }
            this.SearchResult.HasExtraInfoLoaded = this.Success;
            this.SearchResult.IsExtraInfoLoading = false;
        }

        /// <summary>
        /// If a path is set, the bytes are ignored even when present. If neither source yields an
        /// image, or building fails, PrimaryPicture keeps its previous value.
        /// </summary>
        private void BuildAndSetImage()
        {
            BitmapImage image = null;
			if (!string.IsNullOrEmpty(this.picturePath))
            {
				image = ImageUtils.GetImageFromFile(this.picturePath, true);
			}
			else if (this.pictureBytes != null && this.pictureBytes.Length > 0)
            {
                // build BitmapImage from bytes
                try
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = new MemoryStream(this.pictureBytes);
                    bi.EndInit();
                    // A frozen WPF bitmap can be used from threads other than the one that created
                    // it, which matters when this runs off the UI thread.
                    if (bi.CanFreeze)
                    {
                        bi.Freeze();
                    }
                    image = bi;
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.WARN, "[ExtraInfoBuilder] Failed to build downloaded thumbnail: " + ex.Message);
                    image = null;
                }
            }
            if (image != null)
            {
                this.SearchResult.PrimaryPicture = image;
            }
        }
    }
}
