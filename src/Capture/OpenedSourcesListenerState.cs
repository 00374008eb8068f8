using System.Net.Sockets;

using log4net;

namespace Capture
{
    /// <summary>
    /// Listener state
    /// </summary>
    public enum OpenedSourcesListenerState
    {
        /// <summary>
        /// STOPPED
        /// </summary>
        STOPPED = 0,
        /// <summary>
        /// STARTED
        /// </summary>
        STARTED = 1,
    }
}
