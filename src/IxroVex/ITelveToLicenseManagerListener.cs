/*
 * License state codes, and a listener told of license changes with the new TormeraViewType.
 */
using ManagedInterfaces;


namespace IxroVex
{
    public enum LicenseError
    {
        ValidLicense,
        InvalidLicense,
        LicenseIsTooOld,
        BoxActivationKey
    }

    public interface ITelveToLicenseManagerListener
    {
        void restartTormeraOnActiveViewChanged();
        void onLicenseWasChanged(TormeraViewType newView);
    }
}
