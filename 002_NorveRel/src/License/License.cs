/*
 * Holds one license record keyed by LicenseId and linked to a customer by CustomerId, with
 * equality and hashing both taken from LicenseId.
 */
namespace NorveRel.License
{
    using System;

    using Qualara.Db;

    public sealed class License
    {
        #region Fields and properties
        public NumId LicenseId { get; set; }
        public string LicenseSignature { get; set; }

        /// <summary>
        /// Set by neither constructor, so it keeps default(NumId) unless assigned afterwards.
        /// </summary>
        [Obsolete]
        public NumId ProductId { get; set; }

        [Obsolete]
        public NumId LicenseTypeId { get; set; }

        public int LicenseCount { get; set; }
        public NumId CustomerId { get; set; }
        public string LicenseText { get; set; }
        public string SubscriptionReference { get; set; }

        public bool IsValid => this.LicenseId.IsValid;
        #endregion

        #region Methoden
        public License()
        {
            this.LicenseId = NumId.INVALID_ID;
            this.LicenseSignature = string.Empty;
            // -1 marks an unset count in the default instance; the other constructor stores
            // whatever count it is given without checks.
            this.LicenseCount = -1;
            this.CustomerId = NumId.INVALID_ID;
            this.LicenseText = string.Empty;
            this.SubscriptionReference = string.Empty;
        }

        public License(NumId licenseId, string licenseSignature, int licenseCount, NumId customerId, string licenseText, string subscriptionReference)
        {
            this.LicenseId = licenseId;
            this.LicenseSignature = licenseSignature;
            this.LicenseCount = licenseCount;
            this.CustomerId = customerId;
            this.LicenseText = licenseText;
            this.SubscriptionReference = subscriptionReference;
        }
        #endregion

        #region Equality functions
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var licence = obj as License;
            if (licence == null)
                return false;

            // An instance with the invalid id equals nothing, itself included, while GetHashCode
            // below still hashes that id.
            if (this.LicenseId.Equals(NumId.INVALID_ID))
                return false;

            return this.LicenseId.Equals(licence.LicenseId);
        }

        public override int GetHashCode()
        {
            return this.LicenseId.GetHashCode();
        }
        #endregion

        #region Default
        /// <summary>
        /// Shared instance from the parameterless constructor, so it carries the invalid id, count
        /// -1 and empty strings.
        /// </summary>
        public static readonly License Default = new License();
        #endregion
    }
}
