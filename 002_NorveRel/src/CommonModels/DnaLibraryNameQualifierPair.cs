/*
 * Key made of a DNA library name and a qualifier name, compared by ordinal string equality.
 */
namespace NorveRel.CommonModels
{
    public class DnaLibraryNameQualifierPair
    {
        public string DnaLibraryName { get; set; }
        public string QualifierName { get; set; }

        /// <summary>
        /// Null or empty arguments become empty strings, so after construction both fields are
        /// non-null for GetHashCode.
        /// </summary>
        public DnaLibraryNameQualifierPair(string dnaLibraryName, string qualifierName)
        {
            DnaLibraryName = !string.IsNullOrEmpty(dnaLibraryName) ? dnaLibraryName : string.Empty;
            QualifierName = !string.IsNullOrEmpty(qualifierName) ? qualifierName : string.Empty;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as DnaLibraryNameQualifierPair;
            if (other == null)
            {
                return false;
            }

            return DnaLibraryName == other.DnaLibraryName &&
                QualifierName == other.QualifierName;
        }

        public override int GetHashCode()
        {
            // C# % keeps the dividend's sign, so the qualifier term lies in -508..508 before being
            // XORed with the full name hash.
            return DnaLibraryName.GetHashCode() ^ (QualifierName.GetHashCode() % 509);
        }
    }
}
