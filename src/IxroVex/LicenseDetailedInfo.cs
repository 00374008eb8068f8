/*
 * Plain fields for one license's product, registration type, key, serial and version.
 */
namespace IxroVex
{
    public class LicenseDetailedInfo
    {
        public int productid;
        public int regtype;
        public string license;
        public int serial;
        public string licensedversion;
    };
}
