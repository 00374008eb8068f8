namespace ManagedInterfaces
{
    /// <summary>
    /// State of the buy-now button. eNever and empty (no button) are aliases of
    /// BUY_BUTTON_TYPE_NONE.
    /// </summary>
    public enum EnumBuyNowButtonStateType
    {
        BUY_BUTTON_TYPE_NONE = 0,
        eNever = BUY_BUTTON_TYPE_NONE,
        empty = BUY_BUTTON_TYPE_NONE,
        /// <summary>Demo: buy to unlock the full product.</summary>
        BUY_BUTTON_TYPE_CLOSE = 1,
        /// <summary>Retail of a smaller product: upgrade.</summary>
        BUY_BUTTON_TYPE_UPGRADE = 2,
    }
}
