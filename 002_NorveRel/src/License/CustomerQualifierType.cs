/*
 * Describes one kind of customer qualifier as an id, a code and a description, with validity taken
 * from the id alone.
 */
namespace NorveRel.License
{
    using Qualara.Db;

    public class CustomerQualifierType
    {
        #region Fields and properties
        public NumId CustomerQualifierTypeId { get; set; }
        public string CustomerQualifierTypeCode { get; set; }
        public string CustomerQualifierTypeDescription { get; set; }

        public bool IsValid => this.CustomerQualifierTypeId.IsValid;
        #endregion

        #region Methoden

        /// <summary>
        /// Leaves every property at its default, so the strings stay null, unlike INVALID, which
        /// sets them to empty strings.
        /// </summary>
        public CustomerQualifierType()
        {
        }

        public CustomerQualifierType(
            NumId customerQualifierTypeId,
            string customerQualifierTypeCode,
            string customerQualifierTypeDescription)
        {
            this.CustomerQualifierTypeId = customerQualifierTypeId;
            this.CustomerQualifierTypeCode = customerQualifierTypeCode;
            this.CustomerQualifierTypeDescription = customerQualifierTypeDescription;
        }
        #endregion

        #region Konstanten
        public static readonly CustomerQualifierType INVALID = new CustomerQualifierType(NumId.INVALID_ID, string.Empty, string.Empty);
        #endregion
    }
}
