/*
 * Runs checks before a capture starts, each returning true when the start may go ahead. When a
 * limit is hit, the decision passes to a dialog callback whose result is returned.
 */
using IxroVex;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Capture
{
    public static class CaptureLimitsHelper
    {
        public static bool CanStartByBatteryPowerLimits()
        {
            // Any status other than Offline, including Unknown, counts as mains power, so the
            // dialog appears only when the line is known to be off.
            var isCharging = SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Offline;
            return isCharging || TormeraGUICallbacks.Func_ShowComputerRunningOnBatteryDialog();
        }

        public static bool CanStartByRAMLimits(ICaptureVideoConfig videoConfig, long minRAMLimitInBytes)
        {
            if (videoConfig.DoNotShowRAMLimitsWarningAgain)
                return true;

            var sizeInBytes = MachineConfiguration.GetPhysicalRamBytes();
            // A size of zero or less is treated as unknown and allows the start. Otherwise the RAM
            // must be strictly above the limit to skip the warning.
            return (sizeInBytes <= 0) || (sizeInBytes > minRAMLimitInBytes) || TormeraGUICallbacks.Func_ShowRAMLimitsWarningDialog(videoConfig);
        }

        public static bool CanStartByIncompatibleAppsLimits(bool isVideo, ICaptureConfig config, List<IIncompatibleApplication> incompatibleApplications)
        {
            if (!config.DoNotCheckForIncompatibleAppsAgain)
            {
                // Only apps whose criticality for the current kind of recording is not NONE count,
                // and with none left no dialog is shown.
                var filteredApps = incompatibleApplications.Where(a => isVideo ? a.VideoRecordingCriticality != CriticalityLevel.NONE : a.AudioRecordingCriticality != CriticalityLevel.NONE).ToList();
                if (filteredApps.Any())
                    return TormeraGUICallbacks.Func_ShowIncompatibleApplicationsDialog(config, filteredApps);
            }
            return true;
        }
    }
}
