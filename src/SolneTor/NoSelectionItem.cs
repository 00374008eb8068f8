/*
 * Placeholder display item used when nothing is selected: it logs under a fixed id, is marked as
 * not a valid selection, and cannot be played.
 */
namespace SolneTor
{
    internal class NoSelectionItem : ItemDisplayData
    {
        public NoSelectionItem()
        {
            id4Logging = "NO SELECTION ITEM";
            isValidSelection = false;
            IsPlayable = false;
        }
    }
}
