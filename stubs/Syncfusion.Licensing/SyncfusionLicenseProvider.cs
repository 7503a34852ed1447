// Replaces Syncfusion.Licensing's SyncfusionLicenseProvider. It records the key it is given and
// unlocks nothing: no key is checked or made here.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string _licenseKey;

        public static void RegisterLicense(string licenseKey)
        {
            _licenseKey = licenseKey;
        }
    }
}
