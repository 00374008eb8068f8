using ManagedInterfaces;
using System.Collections.Generic;

namespace SearchMusic
{
    // SearchPluginsStore that does not handle searching through plugins:
    // Serves as single state to save IsSelectedForSearch in settings
    public class DummySearchPluginsStore : SearchPluginsStore
    {
        #region Methods

        /// <summary>
        /// Returns false without registering plugins, so this store only holds the
        /// IsSelectedForSearch state kept in settings.
        /// </summary>
        protected override bool AddOrUpdateSearchPlugins(ICollection<string> allSearchPluginNames)
        {
            return false;
        }

        /// <summary>
        /// Always reports the manager as ready, so callers never wait on a plugins manager here.
        /// </summary>
        protected override bool IsPluginsManagerInitialized()
        {
            return true;
        }

        #endregion Methods
    }
}
