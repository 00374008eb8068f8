namespace IxroVex
{
    /// <summary>
    /// Which tracks of an artist wish a fulfillment job looks for.
    /// </summary>
    public enum ArtistWishesSelectionType
    {
        TopHitsOnly,
        WellKnownTracks,
        CompleteOfficialDiscography,
        LoadEverything
    }
}
