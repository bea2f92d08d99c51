/*
 * Records one subscription period of a license as a start and end date, keyed by its own id and
 * linked to the license by LicenseId; equality and hashing follow that own id.
 */
namespace NorveRel.License
{
    using System;

    using Qualara.Db;

    public sealed class LicenseSubscriptionPeriod
    {
        #region Fields and properties
        public NumId LicenseSubscriptionPeriodId { get; set; }
        public NumId LicenseId { get; set; }
        public DateTime PeriodStartDate { get; set; }
        public DateTime PeriodEndDate { get; set; }

        public bool IsValid => this.LicenseSubscriptionPeriodId.IsValid;
        #endregion

        #region Methoden

        public LicenseSubscriptionPeriod()
        {
            this.LicenseSubscriptionPeriodId = NumId.INVALID_ID;
            this.LicenseId = NumId.INVALID_ID;
            // DateTime.MinValue marks both dates as unset; neither constructor checks that the
            // start comes before the end.
            this.PeriodStartDate = DateTime.MinValue;
            this.PeriodEndDate = DateTime.MinValue;
        }

        public LicenseSubscriptionPeriod(NumId licenseSubscriptionPeriodId, NumId licenseId, DateTime periodStartDate, DateTime periodEndDate)
        {
            this.LicenseSubscriptionPeriodId = licenseSubscriptionPeriodId;
            this.LicenseId = licenseId;
            this.PeriodStartDate = periodStartDate;
            this.PeriodEndDate = periodEndDate;
        }
        #endregion

        #region Equality functions
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var licence = obj as LicenseSubscriptionPeriod;
            if (licence == null)
                return false;

            // Returns false whenever this instance's id is invalid, so INVALID equals no period,
            // itself included.
            if (this.LicenseSubscriptionPeriodId.Equals(NumId.INVALID_ID))
                return false;

            return this.LicenseSubscriptionPeriodId.Equals(licence.LicenseSubscriptionPeriodId);
        }

        public override int GetHashCode()
        {
            return this.LicenseSubscriptionPeriodId.GetHashCode();
        }
        #endregion

        #region Konstanten
        /// <summary>
        /// Built through the four-argument constructor with the same values the parameterless
        /// constructor would set.
        /// </summary>
        public static readonly LicenseSubscriptionPeriod INVALID = new LicenseSubscriptionPeriod(NumId.INVALID_ID, NumId.INVALID_ID, DateTime.MinValue, DateTime.MinValue);
        #endregion
    }
}
