/*
 * A non-selectable, non-playable dashboard item that only carries a fixed text.
 */
namespace Dashboard
{
    public class GlobalTextItem : GlobalItem
    {
        public GlobalTextItem(string text)
        {
            Text = text;

            IsSelectable = false;
            IsPlayable = false;
        }

        public string Text
        {
            get;
            private set;
        }
    }
}
