/*
 * Abstract validator reached through a static Instance that only subclasses can assign; subclasses
 * read details from a key and check it against a product version.
 */
namespace IxroVex
{
    /// <summary>Base class for License validators</summary>
    public abstract class LicenseValidator
    {
        public static LicenseValidator Instance { get; protected set; }

        abstract public LicenseInfo extractLicenseInfo(string licenseKey);
        abstract public string getProductNameForLicense(string licenseKey);
        abstract public string getProductVersionForLicense(string licenseKey);
        abstract public LicenseError checkLicense(string licenseKey, ushort productVersion);

    }
}
