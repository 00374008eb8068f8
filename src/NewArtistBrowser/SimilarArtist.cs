namespace NewArtistBrowser
{
    /// <summary>
    /// An artist similar to a queried one, with the similarity the server reported scaled to 0..1
    /// relative to the most similar artist of the same answer.
    /// </summary>
    public class SimilarArtist
    {
        public SimilarArtist(ArtistData data, double normalizedSimilarity)
        {
            Data = data;
            NormalizedSimilarity = normalizedSimilarity;
        }

        public ArtistData Data { get; private set; }
        public double NormalizedSimilarity { get; private set; }
    }
}
