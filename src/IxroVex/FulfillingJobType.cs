namespace IxroVex
{
    /// <summary>
    /// Limit of a wishlist fulfillment job: none, a number of files, an amount of data or an end
    /// time.
    /// </summary>
    public enum FulfillingJobType
    {
        Unlimited,
        FilesCount,
        DataAmount,
        EndTime
    }
}
