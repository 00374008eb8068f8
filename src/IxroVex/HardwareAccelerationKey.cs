/*
 * Names the hardware video encoding choices per vendor and codec, H.264 or HEVC; NotAvailable
 * comes first, so it is value zero and the default for an unset field.
 */
using MediaManager.Model;
using MediaManager.TabMusic;
using MediaManager.ViewModel;
using System.Timers;
using System.Windows.Threading;
using System.Windows;
using SolneTor;
using ManagedInterfaces;
using IxroVex.Utils;
using jData.media;
using log4net.Repository.Hierarchy;
using log4net;

namespace IxroVex
{
    public enum HardwareAccelerationKey
    {
        NotAvailable,
        NVIDIAH264HardwareAcceleration,
        NVIDIAHEVCHardwareAcceleration,
        IntelH264HardwareAcceleration,
        IntelHEVCHardwareAcceleration,
        AMDH264HardwareAcceleration,
        AMDHEVCHardwareAcceleration
    }
}
