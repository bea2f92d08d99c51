using System;

namespace NorveRel.Licensing
{
    /// <summary>
    /// Defines a collection of tables, columns and other properties that need to be known by the CardTrack
    /// Licence View tool. It is possible to search Licence entries using the Cardtrak Admin website,
    /// however, this assumes that a logged in user will be required to log in to the website and be doing this
    /// work interactively. The purpose of the LicenceViewer tool is to allow a console operator to access the database
    /// and generate a CSV listing of all licences on the system. This enables a coordinator with access to a database
    /// client to be able to return all rows and then import it into a spreadsheet.
    /// 
    /// This software depends upon a library containing a license CSV string generator.
    /// The CSV string generator in itself is not very complex however it does need to take
    /// tables, columns and lookup values as input. This class has been added to the helper
    /// library to give visibility to the attributes used by it.
    ///
    /// The tables and fields should reflect the table attributes to be found in the Crs.Db library 
    /// MySqlCrsSchemaInfo class.
    /// </summary>
    static class LicenseViewerSchemaInfo
    {
        /// <summary>
        /// Audit column names shared by the tables listed below.
        /// </summary>
        public static readonly string CREATED_USER_COLUMN_NAME = "CREATED_USER";
        public static readonly string MODIFIED_USER_COLUMN_NAME = "MODIFIED_USER";

        /// <summary>
        /// Bind variable names are used as query parameter names, so they must match the names used
        /// in the SQL text exactly.
        /// </summary>
        public static readonly string LOOKUP_CODE_BIND_VARIABLE_NAME = "Code";
        public static readonly string CREATED_USER_BIND_VARIABLE = "CreatedUser";
        public static readonly string MODIFIED_USER_BIND_VARIABLE = "ModifiedUser";

        #region Bind Variable Names: Customer table

        /// <summary>
        /// Bind variable names for the CUSTOMER table. Renaming one breaks any query that binds it.
        /// </summary>
        public static readonly string CUSTOMER_ID_BIND_VARIABLE_NAME = "CustomerId";
        public static readonly string CUSTOMER_CONTACT_NAME_BIND_VARIABLE_NAME = "ContactName";
        public static readonly string CUSTOMER_COMPANY_NAME_BIND_VARIABLE_NAME = "CompanyName";
        public static readonly string CUSTOMER_CONTACT_EMAIL_BIND_VARIABLE_NAME = "ContactEmail";
        public static readonly string CUSTOMER_USER_NAME_BIND_VARIABLE_NAME = "UserName";
        public static readonly string CUSTOMER_PASSWORD_SALT_BIND_VARIABLE_NAME = "PasswordSalt";
        public static readonly string CUSTOMER_PASSWORD_HASH_BIND_VARIABLE_NAME = "PasswordHash";
        public static readonly string CUSTOMER_COUNTRY_CODE_BIND_VARIABLE_NAME = "CountryCode";
        public static readonly string CUSTOMER_CONTACT_PHONE_BIND_VARIABLE_NAME = "ContactPhone";

        #endregion Bind Variable Names: Customer table


        #region Table Name/Alias and Column Names: Customer table
        /// <summary>
        /// The result set is read by prefix plus column name, for example "C_" + "CUSTOMER_ID"
        /// gives "C_CUSTOMER_ID". Queries must alias selected columns in that exact form.
        /// </summary>
        public static readonly string CUSTOMER_TABLE_PREFIX = "C_";
        /// <summary>
        /// Table alias used in joins. It is kept separate from the prefix, which is the alias
        /// followed by "_".
        /// </summary>
        public static readonly string CUSTOMER_TABLE_ALIAS = "C";
        public static readonly string CUSTOMER_TABLE_NAME = "CUSTOMER";
        public static readonly string CUSTOMER_ID_COLUMN_NAME = "CUSTOMER_ID";
        public static readonly string CUSTOMER_CONTACT_NAME_COLUMN_NAME = "CONTACT_NAME";
        public static readonly string CUSTOMER_COMPANY_NAME_COLUMN_NAME = "COMPANY_NAME";
        public static readonly string CUSTOMER_CONTACT_EMAIL_COLUMN_NAME = "CONTACT_EMAIL";
        public static readonly string CUSTOMER_CONTACT_PHONE_COLUMN_NAME = "CONTACT_PHONE";
        /// <summary>
        /// USER_NAME is defined here but not read by the customer builder.
        /// </summary>
        public static readonly string CUSTOMER_USER_NAME_COLUMN_NAME = "USER_NAME";
        public static readonly string CUSTOMER_PASSWORD_SALT_COLUMN_NAME = "PASSWORD_SALT";
        public static readonly string CUSTOMER_PASSWORD_HASH_COLUMN_NAME = "PASSWORD_HASH";
        public static readonly string CUSTOMER_COUNTRY_CODE_COLUMN_NAME = "COUNTRY_CODE";
        #endregion Table Name/Alias and Column Names: Customer table

        #region Bind Variable Names: Customer Qualifier Type table

        public static readonly string CUSTOMER_QUALIFIER_TYPE_ID_BIND_VARIABLE_NAME = "CustQualifierTypeId";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_CODE_BIND_VARIABLE_NAME = "CustQualifierTypeCode";

        #endregion Bind Variable Names: Customer Qualifier Type table


        #region Table Name/Alias and Column Names: Customer Qualifier Type table
        /// <summary>
        /// With this prefix the type id is read as "CQT_CUSTOMER_QUALIFIER_TYPE_ID".
        /// </summary>
        public static readonly string CUSTOMER_QUALIFIER_TYPE_TABLE_PREFIX = "CQT_";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_TABLE_ALIAS = "CQT";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_TABLE_NAME = "CUSTOMER_QUALIFIER_TYPE";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_ID_COLUMN_NAME = "CUSTOMER_QUALIFIER_TYPE_ID";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_CODE_COLUMN_NAME = "QUALIFIER_TYPE_CODE";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_DESCRIPTION_COLUMN_NAME = "QUALIFIER_TYPE_DESCRIPTION";
        #endregion Table Name/Alias and Column Names: Customer Qualifier Type table


        #region Table Name/Alias: Customer Qualifier Type Value table

        /// <summary>
        /// Only the name, alias and prefix are defined for this table, and no columns are read from
        /// it by the helper.
        /// </summary>
        public static readonly string CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_PREFIX = "CQTV_";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_ALIAS = "CQTV";
        public static readonly string CUSTOMER_QUALIFIER_TYPE_VALUE_TABLE_NAME = "CUSTOMER_QUALIFIER_TYPE_VALUE";

        #endregion


        #region Bind Variable Names: CUSTOMER_QUALIFIER table

        public static readonly string CUSTOMER_QUALIFIER_VALUE_BIND_VARIABLE_NAME = "CustQualifierValue";

        #endregion

        #region Table Name/Alias and Column Names: CUSTOMER_QUALIFIER table
        /// <summary>
        /// The CUSTOMER_QUALIFIER table reuses the type id and customer id column names from the
        /// other tables. It is distinguished only by the "CQ_" prefix, for example
        /// "CQ_CUSTOMER_ID".
        /// </summary>
        public static readonly string CUSTOMER_QUALIFIER_TABLE_PREFIX = "CQ_";
        public static readonly string CUSTOMER_QUALIFIER_TABLE_ALIAS = "CQ";
        public static readonly string CUSTOMER_QUALIFIER_TABLE_NAME = "CUSTOMER_QUALIFIER";
        /// <summary>
        /// The column name repeats the table name, so the full alias is
        /// "CQ_CUSTOMER_QUALIFIER_VALUE".
        /// </summary>
        public static readonly string CUSTOMER_QUALIFIER_VALUE_COLUMN_NAME = "CUSTOMER_QUALIFIER_VALUE";
        #endregion Table Name/Alias and Column Names: CUSTOMER_QUALIFIER table


        #region Bind Variable Names: LICENSE table

        public static readonly string LICENSE_ID_BIND_VARIABLE_NAME = "LicenseId";
        public static readonly string LICENSE_SIGNATURE_BIND_VARIABLE_NAME = "LicenseSig";
        public static readonly string LICENSE_CREATED_DATE_BIND_VARIABLE_NAME = "LicenseCreated";
        public static readonly string LICENSE_COUNT_BIND_VARIABLE_NAME = "LicenseCount";
        public static readonly string LICENSE_TEXT_BIND_VARIABLE_NAME = "LicenseText";
        public static readonly string LICENSE_SUBSCRIPTION_REFERENCE_BIND_VARIABLE_NAME = "SubscriptionReference";

        #endregion


        #region Table Name/Alias and Column Names: LICENSE table
        /// <summary>
        /// The licence id appears under several prefixes: "L_LICENSE_ID" from LICENSE and
        /// "LQ_LICENSE_ID" from LICENSE_QUALIFIER. Each builder reads a specific one.
        /// </summary>
        public static readonly string LICENSE_TABLE_PREFIX = "L_";
        public static readonly string LICENSE_TABLE_ALIAS = "L";
        public static readonly string LICENSE_TABLE_NAME = "LICENSE";
        public static readonly string LICENSE_ID_COLUMN_NAME = "LICENSE_ID";
        public static readonly string LICENSE_SIGNATURE_COLUMN_NAME = "LICENSE_SIGNATURE";
        /// <summary>
        /// CREATED_DATE is defined for LICENSE but is not read by the licence builder.
        /// </summary>
        public static readonly string LICENSE_CREATED_DATE_COLUMN_NAME = "CREATED_DATE";
        public static readonly string LICENSE_COUNT_COLUMN_NAME = "LICENSE_COUNT";
        /// <summary>
        /// This column holds encrypted text, which the helper decrypts on reading.
        /// </summary>
        public static readonly string LICENSE_TEXT_COLUMN_NAME = "LICENSE_TEXT";
        public static readonly string LICENSE_SUBSCRIPTION_REFERENCE_COLUMN_NAME = "SUBSCRIPTION_REFERENCE";
        #endregion Table Name/Alias and Column Names: LICENSE table


        #region Bind Variable Names: LICENSE_QUALIFIER table

        public static readonly string LICENSE_QUALIFIER_VALUE_BIND_VARIABLE_NAME = "LicQualifierValue";
        public static readonly string LICENSE_QUALIFIER_CODE_BIND_VARIABLE_NAME = "LicQualifierCode";

        #endregion


        #region Table Name/Alias and Column Names: LICENSE_QUALIFIER table
        /// <summary>
        /// Prefix for licence qualifier columns, giving for example "LQ_LICENSE_QUALIFIER_CODE".
        /// </summary>
        public static readonly string LICENSE_QUALIFIER_TABLE_PREFIX = "LQ_";
        public static readonly string LICENSE_QUALIFIER_TABLE_ALIAS = "LQ";
        public static readonly string LICENSE_QUALIFIER_TABLE_NAME = "LICENSE_QUALIFIER";
        public static readonly string LICENSE_QUALIFIER_CODE_COLUMN_NAME = "LICENSE_QUALIFIER_CODE";
        public static readonly string LICENSE_QUALIFIER_VALUE_COLUMN_NAME = "LICENSE_QUALIFIER_VALUE";
        #endregion Table Name/Alias and Column Names: LICENSE_QUALIFIER table


        #region LICENSE_SUBSCRIPTION_PERIOD table

        /// <summary>
        /// Bind variable name for the id of the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_ID_BIND_VARIABLE_NAME = "LicSubsPeriodId";

        /// <summary>
        /// Bind variable name for the start date of the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_START_DATE_BIND_VARIABLE_NAME = "LicSubsPeriodStart";

        /// <summary>
        /// Bind variable name for the end date of the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_END_DATE_BIND_VARIABLE_NAME = "LicSubsPeriodEnd";


        /// <summary>
        /// Column prefix for the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_TABLE_PREFIX = "LSP_";

        /// <summary>
        /// Table alias for the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_TABLE_ALIAS = "LSP";

        /// <summary>
        /// Name for the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_TABLE_NAME = "LICENSE_SUBSCRIPTION_PERIOD";

        /// <summary>
        /// Name for the LicenceSubscriptionPeriod column in the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_ID_COLUMN_NAME = "LICENSE_SUBSCRIPTION_PERIOD_ID";

        /// <summary>
        /// Name for the PeriodStartDate column in  the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_START_DATE_COLUMN_NAME = "PERIOD_START_DATE";

        /// <summary>
        /// Name for the PeriodEndDate column in  the LICENSE_SUBSCRIPTION_PERIOD table.
        /// </summary>
        public static readonly string LICENSE_SUBSCRIPTION_PERIOD_END_DATE_COLUMN_NAME = "PERIOD_END_DATE";

        #endregion LICENSE_SUBSCRIPTION_PERIOD table
    }
}
