// Replaces Syncfusion.Licensing's SyncfusionLicenseProvider. It takes the key it is given and
// unlocks nothing: no key is checked or made here.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
