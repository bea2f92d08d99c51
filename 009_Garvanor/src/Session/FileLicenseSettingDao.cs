/*
 * Loads license information from two places: a "garvanor.lic" deployment file on disk, or the
 * LicenseFile entry in the application's user settings. It can also write license text back into
 * that setting. Both load paths log failures and return null instead of throwing. Saving stores
 * the text unchanged when StringCipher.IsCodeValid accepts it, and encodes it first otherwise.
 */
using System;
using System.IO;
using Qualara.Common;
using NorveRel.Session;

namespace Garvanor.Session
{
    public class FileLicenseSettingDao : ILicenseSettingsDao
    {
        public LicenseInfo LoadLicenseFile()
        {
            var licenseFile = DeploymentUtil.GetDeploymentFilePath("garvanor.lic", false, true);
            // A missing file is only logged, and parsing is skipped.
            if (!File.Exists(licenseFile))
            {
                SessionLogger.LogError(
                    "*** Warning: license file could not be found. Could be an issue accessing path '" +
                    licenseFile + "' ***", null);
                return null;
            }

            return LicenseInfo.ParseLicenseFromFile(licenseFile);
        }

        #region ILicenseDao methods

        public LicenseInfo LoadLicenseSetting()
        {
            LicenseInfo license = null;
            try
            {
                var licString = Properties.Settings.Default.LicenseFile;
                if (!String.IsNullOrEmpty(licString))
                {
                    license = LicenseInfo.ParseLicense(licString);
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading or parsing the setting is logged and swallowed, so
                // the caller gets null, just as for an empty setting.
                SessionLogger.LogError("Error reading Settings.Default.LicenseFile: ", ex);
            }

            return license;
        }

        public void SaveLicenseSetting(string licenseText)
        {
            if (StringCipher.IsCodeValid(licenseText))
            {
                Properties.Settings.Default.LicenseFile = licenseText;
            }
            else
            {
                Properties.Settings.Default.LicenseFile = StringCipher.Encode(licenseText);
            }

            // Save persists the assignment; without it the new value would only exist in memory
            // for the current process.
            Properties.Settings.Default.Save();
        }

        #endregion ILicenseDao methods
    }
}
