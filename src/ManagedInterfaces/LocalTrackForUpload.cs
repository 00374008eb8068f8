namespace ManagedInterfaces
{
    /// <summary>
    /// A local track found for the server's local-tracks query, with what the server is told
    /// about it.
    /// </summary>
    public class LocalTrackForUpload
    {
        public string Artist { get; set; }

        public string Title { get; set; }

        public string Album { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Length in milliseconds.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Bit rate in kbit/s; 0 when unknown.
        /// </summary>
        public int Bitrate { get; set; }

        public bool IsVideo { get; set; }
    }
}
