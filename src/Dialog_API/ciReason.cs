using System;

namespace Dialog_API
{
    /// <summary>
    /// Why the client reports to the dialog server; the shutdown reasons are combined with
    /// shutdownOfTormera.
    /// </summary>
    [Flags]
    public enum ciReason
    {
        normalStartup = 0x01,
        shutdownOfTormera = 0x02,
        tormeraRestarting = 0x04,
        osShuttingDown = 0x08,
        shutdownByICE = 0x10
    }
}
