/*
 * Pairs a numeric license id with the text shown for it.
 */
namespace IxroVex
{
    public class LicenseData
    {
        public int LicenseId { get; set; }
        public string DisplayString { get; set; }
    }
}
