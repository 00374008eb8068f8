using System.Collections.Generic;
using IxroVex;

namespace ManagedInterfaces
{
    /// <summary>
    /// The licences of this installation as the Dialog API, feedback and search see them.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// The installed licences, best first; empty when only the demo runs.
        /// </summary>
        List<LicenseDetailedInfo> getLicensesDetailedListSorted();

        bool IsDemoLicense();

        /// <summary>
        /// The buy-now button state the licences allow, starting from the state the dialog
        /// server asked for.
        /// </summary>
        EnumBuyNowButtonStateType AdjustBuyNowStateByLicense(EnumBuyNowButtonStateType currentState);

        /// <summary>
        /// Lets the dialog server override the buy-now dialogs at start and at exit: 1 advertised,
        /// 2 enabled, any other value back to the licence matrix.
        /// </summary>
        void OverrideStartupAndExitFlags(int overrideValueForStartup, int overrideValueForExit);
    }
}
