/*
 * Stores one code and value pair attached to a license by LicenseId, with no equality or validity
 * logic.
 */
namespace NorveRel.License
{
    using Qualara.Db;

    public class LicenseQualifier
    {
        #region Fields and properties
        public NumId LicenseId { get; set; }
        public string LicenseQualifierCode { get; set; }
        public string LicenseQualifierValue { get; set; }
        #endregion

        #region Methoden

        /// <summary>
        /// Defaults to the invalid license id and empty strings.
        /// </summary>
        public LicenseQualifier()
        {
            this.LicenseId = NumId.INVALID_ID;
            this.LicenseQualifierCode = string.Empty;
            this.LicenseQualifierValue = string.Empty;
        }

        public LicenseQualifier(NumId licenseId, string licenseQualifierCode, string licenseQualifierValue)
        {
            this.LicenseId = licenseId;
            this.LicenseQualifierCode = licenseQualifierCode;
            this.LicenseQualifierValue = licenseQualifierValue;
        }
        #endregion
    }
}
