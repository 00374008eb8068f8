using System.Collections.Generic;
using System.Windows;

namespace ManagedInterfaces
{
    public interface IFeaturesValidator
    {
        /// <summary>
        /// The showLicenseDlg flag decides whether a refused feature also shows the license dialog;
        /// the overload with owner sets the parent window of that dialog. Asked without the flag,
        /// nothing is shown.
        /// </summary>
        bool isFeatureAllowed(EnumTormeraFeatures feature, bool showLicenseDlg = false);
        bool isFeatureAllowed(EnumTormeraFeatures feature, bool showLicenseDlg, Window owner);
        bool isFeatureVisible(EnumTormeraFeatures feature);
        bool isFeatureLimited(EnumTormeraFeatures feature);
        void incrementDemoCounter(EnumTormeraFeatures feature, int value, bool showLicenseDlg);
        /// <summary>
        /// With silent true the limit is read without showing anything to the user.
        /// </summary>
        int getFeatureTimeLimit(EnumTormeraFeatures feature, bool silent);
        void showFeatureTimeLimit(List<EnumTormeraFeatures> featuresList);
        int getFeatureSizeLimit(EnumTormeraFeatures feature, bool silent);
        void onLimitExceeded(EnumTormeraFeatures feature);
        void onLimitedMedia(List<EnumTormeraFeatures> featuresList);

        /// <summary>
        /// Licence classes of the installed licences; they choose the tab set and the features of
        /// the edition.
        /// </summary>
        bool IsGenericPlatinumLicense();
        bool IsStandard();
        bool IsGenericPremiumLicense();
    }
}
