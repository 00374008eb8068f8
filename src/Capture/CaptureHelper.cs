/*
 * Gates starting a capture on two checks: mains power and physical RAM. Each returns true when its
 * condition holds; otherwise it shows a GUI callback dialog, and a false result from that dialog
 * makes the check return false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ManagedInterfaces;
using BelsaTra.Utils;
using IxroVex;

namespace Capture
{
    public static class CaptureHelper
    {
        public static bool CanStartByBatteryPowerLimits()
        {
            PowerStatus info = SystemInformation.PowerStatus;
            // Any status other than Offline, including Unknown, counts as being on AC power, so no
            // dialog is shown.
            bool onAC = info.PowerLineStatus != System.Windows.Forms.PowerLineStatus.Offline;
            if (!onAC)
            {
                if (!TormeraGUICallbacks.Func_ShowComputerRunningOnBatteryDialog.Invoke())
                    return false;
            }
            return true;
        }

        public static bool CanStartByRAMLimits(ICaptureVideoConfig videoConfig, long minRAMLimitInBytes)
        {
            if (videoConfig.DoNotShowRAMLimitsWarningAgain)
                return true;

            long ramSizeBytes = MachineConfiguration.GetPhysicalRamBytes();

            // A RAM size of zero or less is treated as unknown, so the warning is skipped and the
            // check passes.
            if (ramSizeBytes > 0)
            {
                // The comparison is strict, so RAM exactly equal to the limit still triggers the
                // warning.
                bool enoughRam = ramSizeBytes > minRAMLimitInBytes;
                if (!enoughRam)
                {
                    if (!TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog.Invoke(videoConfig))
                        return false;
                }
            }
            return true;
        }
    }
}
