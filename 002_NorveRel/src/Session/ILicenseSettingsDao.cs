/*
 * Loads license info from a file or from a stored setting, and saves license text as that setting.
 */
namespace NorveRel.Session
{
    public interface ILicenseSettingsDao
    {
        LicenseInfo LoadLicenseFile();
        LicenseInfo LoadLicenseSetting();
        void SaveLicenseSetting(string licenseText);
    }
}
