using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// Receives the opened-sources monitor's reports.
    /// </summary>
    public interface IOpenedSourcesMonitorListenerCS
    {
        /// <summary>
        /// The source keys of all sources that are open now.
        /// </summary>
        void OnStateChanged(List<string> sourceKeys);
    }
}
