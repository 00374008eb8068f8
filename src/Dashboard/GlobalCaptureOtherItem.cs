/*
 * A dashboard list item with no data of its own, marked not selectable.
 */
namespace Dashboard
{
    public class GlobalCaptureOtherItem : GlobalItem
    {
        public GlobalCaptureOtherItem()
        {
            IsSelectable = false;
        }
    }
}
