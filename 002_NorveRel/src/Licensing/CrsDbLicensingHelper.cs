/*
 * Turns one row of a Qualara result set into licensing objects: customers, customer qualifier
 * types, customer qualifiers, licenses, license qualifiers and license subscription periods. Each
 * public Generate method builds its column keys by joining a table prefix to a column name from
 * LicenseViewerSchemaInfo, so "C_" + "CUSTOMER_ID" gives "C_CUSTOMER_ID", and reads them through
 * the private Read helpers. The helpers map a null or unparsable value to a default (empty string,
 * 0 or DateTime.MinValue), so a bad field still yields an object. Stored license text is decrypted
 * with LICENSE_TEXT_ENCRYPTION_PASSWORD before it goes into a License.
 */
using System;
using Qualara.Db;
using Qualara.Common;
using NorveRel.License;

namespace NorveRel.Licensing
{
    /// <summary>
    /// Contains helper methods for the LicenseViewer class. Useful for read operations
    /// from Customer, Customer Qualifier, License, License Qualifier, License Subscription
    /// Period, Customer Qualifier Type and Customer Qualifier Type Value tables.
    /// </summary>
    static class CrsDbLicensingHelper
    {
        /// <summary>
        /// Key passed with the stored license text to Encryptor.DecryptString; it is a public
        /// static that is not readonly, so any assignment changes how every later license row is
        /// decrypted.
        /// </summary>
        public static string LICENSE_TEXT_ENCRYPTION_PASSWORD = "<license-text-encryption-password>";


        #region Customer

        /// <summary>
        /// Expects the row to expose customer columns under the "C_" prefix, such as
        /// "C_CONTACT_NAME".
        /// </summary>
        public static Customer GenerateCustomerFromDataReader(QualaraResultSet resultSet)
        {
            NumId id = ReadIdField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME);
            string contactName = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_NAME_COLUMN_NAME);
            string companyName = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_COMPANY_NAME_COLUMN_NAME);
            string contactEmail = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_EMAIL_COLUMN_NAME);
            string passwordSalt = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_SALT_COLUMN_NAME);
            string passwordHash = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_PASSWORD_HASH_COLUMN_NAME);
            string countryCode = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_COUNTRY_CODE_COLUMN_NAME);
            string contactPhone = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_CONTACT_PHONE_COLUMN_NAME);
            // The customer gets an empty qualifier array because this method reads no qualifier
            // columns; GenerateCustomerQualifierFromDataReader builds those from their own rows.
            return new Customer(id, companyName, contactName, contactEmail, contactEmail, passwordSalt, passwordHash, contactPhone, countryCode, new CustomerQualifier[0]);
        }


        #endregion Customer


        #region Customer Qualifier Type

        public static CustomerQualifierType GenerateCustomerQualifierTypeFromDataReader(QualaraResultSet resultSet)
        {
            NumId id = ReadIdField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME);
            string code = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_CODE_COLUMN_NAME);
            string description = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_DESCRIPTION_COLUMN_NAME);
            return new CustomerQualifierType(id, code, description);
        }


        /// <summary>
        /// Both ids are read under the "CQ_" prefix, for example "CQ_CUSTOMER_QUALIFIER_TYPE_ID"
        /// and "CQ_CUSTOMER_ID", so the query must alias the qualifier table's own columns that
        /// way.
        /// </summary>
        public static CustomerQualifier GenerateCustomerQualifierFromDataReader(QualaraResultSet resultSet)
        {
            NumId                customerQualifierTypeId     = ReadIdField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME);
            string               value                       = ReadStringField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME);
            NumId                customerId                  = ReadIdField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME);
            return new CustomerQualifier(customerQualifierTypeId, value, customerId);
        }

        #endregion Customer Qualifier Type


        #region License

        /// <summary>
        /// Needs license columns under "L_" and the owning customer's id under "C_" in the same
        /// row, so the query must join the license and customer tables.
        /// </summary>
        public static NorveRel.License.License GenerateLicenseFromDataReader(QualaraResultSet resultSet)
        {
            NumId licenseId = ReadIdField(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME);
            string licenseSig = ReadStringField(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_SIGNATURE_COLUMN_NAME);
            // A count column that is null, empty or not an integer becomes 0.
            int licenseCount = ReadPositiveInteger(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_COUNT_COLUMN_NAME);
            string encryptedLicenseData = ReadStringField(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_TEXT_COLUMN_NAME);
            string subsRef = ReadStringField(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_REFERENCE_COLUMN_NAME);

            // Decryption runs before the customer id is read, so the License always receives the
            // plain text and never the stored encrypted form.
            string licenseData = Encryptor.DecryptString(encryptedLicenseData, LICENSE_TEXT_ENCRYPTION_PASSWORD);
            NumId customerId = ReadIdField(resultSet, LicenseViewerSchemaInfo.CUSTOMER_TABLE_PREFIX + LicenseViewerSchemaInfo.CUSTOMER_ID_COLUMN_NAME);


            return new NorveRel.License.License(licenseId, licenseSig, licenseCount, customerId, licenseData, subsRef);
        }


        /// <summary>
        /// Values are read in code, value, id order but the constructor takes the license id first.
        /// </summary>
        public static LicenseQualifier GenerateLicenseQualifierFromDataReader(QualaraResultSet resultSet)
        {
            string qualifierCode    = ReadStringField(resultSet, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_CODE_COLUMN_NAME);
            string qualifierValue   = ReadStringField(resultSet, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_QUALIFIER_VALUE_COLUMN_NAME);
            NumId licenseId         = ReadIdField(resultSet, LicenseViewerSchemaInfo.LICENSE_QUALIFIER_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME);

            return new LicenseQualifier(licenseId, qualifierCode, qualifierValue);
        }


        /// <summary>
        /// Rows must carry the period id, the "L_" license id and "LSP_" dates together, which
        /// implies a license joined with its subscription periods.
        /// </summary>
        public static LicenseSubscriptionPeriod GenerateLicenseSubscriptionPeriodFromDataReader(QualaraResultSet resultSet)
        {
            // Concatenating with string.Empty adds no prefix, so this column is looked up as
            // "LICENSE_SUBSCRIPTION_PERIOD_ID" while every other column here carries a prefix.
            NumId periodId      = ReadIdField(resultSet, string.Empty + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_ID_COLUMN_NAME);
            NumId licenseId     = ReadIdField(resultSet, LicenseViewerSchemaInfo.LICENSE_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_ID_COLUMN_NAME);
            DateTime startDate  = ReadDateTimeField(resultSet, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_START_DATE_COLUMN_NAME);
            DateTime endDate    = ReadDateTimeField(resultSet, LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_TABLE_PREFIX + LicenseViewerSchemaInfo.LICENSE_SUBSCRIPTION_PERIOD_END_DATE_COLUMN_NAME);

            return new LicenseSubscriptionPeriod(periodId, licenseId, startDate, endDate);
        }

        #endregion License


        #region Helper Methods

        /// <summary>
        /// Hands the raw column value straight to the NumId constructor with no null check, so how
        /// a missing id is handled depends on NumId.
        /// </summary>
        private static NumId ReadIdField(QualaraResultSet resultSet, string columnName)
        {
            return new NumId((object)resultSet[columnName]);
        }


        /// <summary>
        /// "42" gives 42, while null, text that is empty (as DBNull.Value's is) or "abc" gives 0,
        /// because TryParse writes 0 into result when it fails.
        /// </summary>
        private static int ReadPositiveInteger(QualaraResultSet resultSet, string columnName)
        {
            int result = 0;
            object fieldValue = resultSet[columnName];
            if (fieldValue != null)
            {
                string strFieldValue = fieldValue.ToString();
                if (string.IsNullOrEmpty(strFieldValue) == false)
                {
                    int.TryParse(strFieldValue, out result);
                }
            }
            return result;
        }


        /// <summary>
        /// Null becomes string.Empty, and any other value becomes its ToString text, so callers
        /// never receive null.
        /// </summary>
        private static string ReadStringField(QualaraResultSet resultSet, string columnName)
        {
            string result = string.Empty;
            object fieldValue = resultSet[columnName];
            if (fieldValue != null)
            {
                result = fieldValue.ToString();
            }
            return result;
        }


        /// <summary>
        /// Null gives DateTime.MinValue; an unparsable value also ends as MinValue because a failed
        /// TryParse writes default(DateTime), which equals MinValue.
        /// </summary>
        private static DateTime ReadDateTimeField(QualaraResultSet resultSet, string columnName)
        {
            DateTime result = DateTime.MinValue;
            object fieldValue = resultSet[columnName];
            if (fieldValue != null)
            {
                // The value goes through ToString and back through TryParse, which uses the
                // current culture, so a date in a different culture's format may fail to parse or
                // be read with day and month swapped.
                DateTime.TryParse(fieldValue.ToString(), out result);
            }
            return result;
        }

        #endregion Helper Methods
    }
}
