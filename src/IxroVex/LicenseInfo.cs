/*
 * Values extracted from one license key; key and version default to empty and the product to
 * Unknown.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public class LicenseInfo
    {
        public uint serialNumber;
        public bool isAbo;
        public TormeraRegistrationType regType;
        public string licenseKey = string.Empty;
        public string licensedVersion = string.Empty;
        public TormeraProductId productId = TormeraProductId.Unknown;
    }
}
