/*
 * Supplies the CadEx license key string that App passes to activation.
 */
namespace cadex
{
    class LicenseKey
    {
        public static string Value()
        {
            return
            "YOUR_CADEX_LICENSE_KEY";
        }
    }
}
