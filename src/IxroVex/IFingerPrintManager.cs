
/*
 * Contract for reacting to license changes and releasing the fingerprint manager.
 */
namespace IxroVex
{
    public interface IFingerPrintManager
    {
        void onLicenseChanged();
        void releaseFingerprintManager();
    }
}
