namespace IxroVex
{
    /// <summary>
    /// Kind of a row of the wishes tree: wished artist, album, compilation or track, a result track
    /// found for a wish, or the placeholder track of an artist without tracks.
    /// </summary>
    public enum WishItemType
    {
        Artist,
        ArtistAlbum,
        Compilation,
        WishedTrack,
        ResultTrack,
        EmptyArtistDummyTrack
    }
}
