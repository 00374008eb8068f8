/*
 * Base for search result items that adds a wished flag, with writes routed through SetAndNotify so
 * bindings see changes.
 */
using SolneTor;

namespace SearchMusic
{
    public class SearchItemBase : ItemDisplayData
    {
        #region Fields

        protected bool isWished;

        #endregion Fields

        #region Properties

        public virtual bool IsWished
        {
            get { return isWished; }
            set { SetAndNotify(ref isWished, value, nameof(IsWished)); }
        }

        #endregion Properties
    }
}
