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
        /// NONE: the listener was never started or stopped
        /// </summary>
        NONE = -1,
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
