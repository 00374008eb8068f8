using System;
using System.Windows.Media.Imaging;
using IxroVex.Utils;

namespace NewArtistBrowser
{
    /// <summary>
    /// One artist of the artist browser as the catalogue knows it: name, uid, picture and weight.
    /// An ArtistData with an empty ArtistUID stands for "not found in the catalogue".
    /// </summary>
    public class ArtistData
    {
        public ArtistData(string artistName, string artistUid, string imageUriString, double originalWeight)
        {
            ArtistName = artistName ?? string.Empty;
            ArtistUID = artistUid ?? string.Empty;
            ImageUriString = imageUriString;
            OriginalWeight = originalWeight;
        }

        public ArtistData(jData.media.Artist serverData)
            : this(serverData.artist, serverData.artistUID, absoluteServerUrl(serverData.coverUrl), serverData.weight)
        {
        }

        /// <summary>
        /// The server gives pictures as paths on the server; they are made full addresses (a path
        /// stays as it is while no server is known).
        /// </summary>
        private static string absoluteServerUrl(string url)
        {
            Uri absolute;
            if (string.IsNullOrEmpty(url) || Uri.TryCreate(url, UriKind.Absolute, out absolute))
                return url;
            try
            {
                var builder = IxroVex.TormeraServerAPI.TormeraServerBaseAPI.CreateHttpBuilder();
                builder.Path = url.TrimStart('/');
                return builder.Uri.AbsoluteUri;
            }
            catch (Exception)
            {
                return url;
            }
        }

        public string ArtistName { get; private set; }
        public string ArtistUID { get; private set; }
        public string ImageUriString { get; private set; }
        /// <summary>
        /// Weight (importance) the server gave the artist; 0 when unknown.
        /// </summary>
        public double OriginalWeight { get; private set; }

        public bool IsFound { get { return !string.IsNullOrEmpty(ArtistUID); } }

        /// <summary>
        /// Starts loading the artist picture through the server image cache; onDownloaded gets the
        /// image once it is there. Without a picture url nothing is loaded and onDownloaded is not
        /// called.
        /// </summary>
        public void downloadArtistImage(Action<BitmapImage> onDownloaded)
        {
            if (string.IsNullOrEmpty(ImageUriString))
                return;

            _ = new CachedServerImage(ImageUriString, onDownloaded).Image;
        }

        public override string ToString()
        {
            return ArtistName;
        }
    }
}
