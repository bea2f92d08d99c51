/*
 * Plain data holders for a customer record and its qualifier rows, each keyed by a NumId and each
 * offering a shared INVALID instance built from the parameterless constructor. A Customer carries
 * its qualifiers in the Metadata array, and each CustomerQualifier repeats the owning CustomerId
 * next to the id of its qualifier kind. Customer equality goes by CustomerId alone.
 */
namespace NorveRel.License
{
    using System;

    using Qualara.Db;

    using global::NorveRel.Licensing;

    public sealed class Customer
    {
        #region Fields and properties
        public NumId CustomerId { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string UserName { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public string Password { get; set; }
        public string ContactPhone { get; set; }
        public string CountryCode { get; set; }
        public CustomerQualifier[] Metadata { get; set; }

        /// <summary>
        /// Delegates to NumId.IsValid on the id only; no other field is checked, so a customer with
        /// empty names still counts as valid.
        /// </summary>
        public bool IsValid => this.CustomerId.IsValid;
        #endregion

        #region Methoden
        /// <summary>
        /// Nine-argument form for a plain password: PasswordSalt and PasswordHash are set to empty
        /// strings. The ten-argument overload below differs only in arity, which is what keeps the
        /// two apart.
        /// </summary>
        public Customer(NumId customerId, string companyName, string contactName, string userName, string contactEmail, string password, string contactPhone, string countryCode, CustomerQualifier[] metadata)
        {
            this.CustomerId = customerId;
            this.CompanyName = companyName;
            this.ContactName = contactName;
            this.UserName = userName;
            this.ContactEmail = contactEmail;
            this.Password = password;
            this.PasswordSalt = String.Empty;
            this.PasswordHash = String.Empty;
            this.ContactPhone = contactPhone;
            this.CountryCode = countryCode;
            this.Metadata = metadata;
        }

        /// <summary>
        /// Takes a stored salt and hash instead of a password and sets Password to an empty string,
        /// so exactly one side of the credentials is filled.
        /// </summary>
        public Customer(NumId customerId, string companyName, string contactName, string userName, string contactEmail, string passwordSalt, string passwordHash, string contactPhone, string countryCode, CustomerQualifier[] metadata)
        {
            this.CustomerId = customerId;
            this.CompanyName = companyName;
            this.ContactName = contactName;
            this.UserName = userName;
            this.ContactEmail = contactEmail;
            this.PasswordSalt = passwordSalt;
            this.PasswordHash = passwordHash;
            this.Password = String.Empty;
            this.ContactPhone = contactPhone;
            this.CountryCode = countryCode;
            this.Metadata = metadata;
        }

        /// <summary>
        /// Sets every string to empty rather than null and Metadata to a zero-length array, so
        /// readers of the default instance need no null checks.
        /// </summary>
        public Customer()
        {
            this.CustomerId = NumId.INVALID_ID;
            this.CompanyName = string.Empty;
            this.ContactName = string.Empty;
            this.UserName = string.Empty;
            this.ContactEmail = string.Empty;
            this.PasswordSalt = string.Empty;
            this.PasswordHash = string.Empty;
            this.Password = String.Empty;
            this.ContactPhone = string.Empty;
            this.CountryCode = string.Empty;
            this.Metadata = new CustomerQualifier[0];
        }

        #endregion

        #region Equality functions
        /// <summary>
        /// Compares by CustomerId only and ignores every other field. Returns false whenever this
        /// instance's id is NumId.INVALID_ID, so INVALID does not equal itself and two unsaved
        /// customers never compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var licence = obj as Customer;
            if (licence == null)
                return false;

            if (this.CustomerId.Equals(NumId.INVALID_ID))
                return false;

            return this.CustomerId.Equals(licence.CustomerId);
        }

        #endregion

        #region Konstanten
        /// <summary>
        /// Shared instance from the parameterless constructor; its setters are public, so a change
        /// to it is seen by every holder of the reference.
        /// </summary>
        public static readonly Customer INVALID = new Customer();
        #endregion
    }

    /// <summary>
    /// One qualifier value for a customer, holding the id of its qualifier kind and the id of the
    /// customer it belongs to.
    /// </summary>
    public class CustomerQualifier
    {
        #region Fields and properties
        public NumId CustomerQualifierTypeId { get; set; }
        public string CustomerQualifierValue { get; set; }
        public NumId CustomerId { get; set; }
        #endregion

        #region Methoden

        /// <summary>
        /// Defaults both ids to NumId.INVALID_ID and the value to an empty string.
        /// </summary>
        public CustomerQualifier()
        {
            this.CustomerQualifierTypeId = NumId.INVALID_ID;
            this.CustomerQualifierValue = String.Empty;
            this.CustomerId = NumId.INVALID_ID;
        }

        public CustomerQualifier(NumId customerQualifierTypeId, string customerQualifierValue, NumId customerId)
        {
            this.CustomerQualifierTypeId = customerQualifierTypeId;
            this.CustomerQualifierValue = customerQualifierValue;
            this.CustomerId = customerId;
        }
        #endregion

        #region Konstanten
        /// <summary>
        /// Shared default with both ids invalid and an empty value.
        /// </summary>
        public static readonly CustomerQualifier INVALID = new CustomerQualifier();
        #endregion
    }
}
