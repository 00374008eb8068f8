namespace AutoRip
{
    /// <summary>
    /// A position in a ripped stream as reported to the server: the characteristic byte sequence
    /// found there (base64), its offset and the total bytes downloaded at that moment.
    /// </summary>
    public class Broadcast_TrackPosition
    {
        public Broadcast_TrackPosition(string characteristicSequence, long offset, long totalDownloaded)
        {
            this.characteristicSequence = characteristicSequence;
            this.offset = offset;
            this.totalDownloaded = totalDownloaded;
        }

        public string characteristicSequence;
        public long offset;
        public long totalDownloaded;

        public string toLog()
        {
            return string.Format("charSeq={0}, offset={1}, totalDownloaded={2}", characteristicSequence, offset, totalDownloaded);
        }
    }
}
