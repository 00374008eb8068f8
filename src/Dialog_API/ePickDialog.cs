namespace Dialog_API
{
    /// <summary>Which dialog of the update block to show.</summary>
    public enum ePickDialog
    {
        pickUpdate,
        pickBuyNow,
        pickAdditional
    }
}
