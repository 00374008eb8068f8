using System;
using System.Collections.Generic;
using MediaManager.Model;

namespace IxroVex.MM
{
    /// <summary>
    /// Watches for removable media (USB disks, phones) coming and going; each arrival or removal
    /// is reported with the device it concerns.
    /// </summary>
    public interface IMediaDetector
    {
        event EventHandler<Device> MediaArrived;
        event EventHandler<Device> MediaRemoved;

        IEnumerable<Device> DetectedDevices { get; }
    }
}
