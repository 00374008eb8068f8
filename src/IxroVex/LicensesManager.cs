/*
 * Abstract license manager reached through a publicly settable static Instance. Subclasses must
 * supply the licensed product lists, the preferred view and the demo, premium and
 * IsLicenseContainingAbo checks. The virtual members default to an empty key, no-op view changes
 * and registrations, zero counts and the view currently active in TormeraView. openEditLicenseDlg
 * cannot be overridden and only forwards its parameters to a GUI callback.
 */
using ManagedInterfaces;
using System.Collections.Generic;

namespace IxroVex
{
    /// <summary>Base class for licenses managers</summary>
    public abstract class LicensesManager
    {
        public static LicensesManager Instance { get; set; }

        #region API methods

        public virtual string getLicenseKeyForFP()
        {
            return string.Empty;
        }

        abstract public List<System.Tuple<TormeraProductId, TormeraRegistrationType>> getLicensedProducts();
        abstract public List<LicenseDetailedInfo> getLicensesDetailedListSorted();
        abstract public List<LicenseData> getLicensesDisplayList();

        public virtual void ChangeViewFromBuyNowDialog(int newView, bool restartApp)
        {
        }

        public virtual TormeraViewType getActiveTormeraView()
        {
            return TormeraView.Instance.ActiveTormeraView;
        }
        abstract public TormeraViewType getPreferredTormeraView();

        public virtual void getLicensesInfo(out int count, out int maxRegType)
        {
            count = maxRegType = 0;
        }
        /// <summary>
        /// The dialog's position, modality and close action all travel in dialogParams unchanged.
        /// </summary>
        public void openEditLicenseDlg(LicenseEditDialogParams dialogParams)
        {
            TormeraGUICallbacks.Action_ShowProductActivationDialog(dialogParams);
        }
        abstract public bool IsDemoLicense();
        abstract public bool IsGenericPremiumLicense();
        abstract public bool IsLicenseContainingAbo();

        #endregion

        #region Only keeping license

        public virtual void RegisterLicense(string license) {}
        public virtual void removeLicense(int serialNumberIndex) {}

        #endregion
    }
}
