namespace IxroVex
{
    /// <summary>
    /// The view of a broadcast tab (radio, TV), as its business logic needs it.
    /// </summary>
    public interface IBroadcastTabView
    {
        /// <summary>
        /// Selects the item in the list and scrolls it into view.
        /// </summary>
        void setSelectedItem(object item);

        void focus();
    }
}
