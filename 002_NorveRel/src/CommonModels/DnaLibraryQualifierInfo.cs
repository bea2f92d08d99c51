/*
 * Holds one qualifier value for a named DNA library, with value equality over library name,
 * qualifier name and value, plus a comparer for ordering such records.
 */
using System.Collections.Generic;
using Qualara.Common;

namespace NorveRel.CommonModels
{
    public class DnaLibraryQualifierInfo
    {
        public string DnaLibraryName { get; set; }

        public string QualifierName { get; set; }

        public string QualifierValue { get; set; }

        /// <summary>
        /// All three fields start as empty strings, so GetHashCode can run on a default instance.
        /// </summary>
        public DnaLibraryQualifierInfo()
        {
            DnaLibraryName = string.Empty;
            this.QualifierName = string.Empty;
            QualifierValue = string.Empty;
        }

        /// <summary>
        /// Arguments are stored as given, so all three must be non-null for GetHashCode, which
        /// calls GetHashCode on each.
        /// </summary>
        public DnaLibraryQualifierInfo(string dnaLibraryName, string qualifierName, string qualifierValue)
        {
            DnaLibraryName = dnaLibraryName;
            this.QualifierName = qualifierName;
            QualifierValue = qualifierValue;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var dnaLibraryNameQualifierValuePair = obj as DnaLibraryQualifierInfo;
            if (dnaLibraryNameQualifierValuePair == null)
            {
                return false;
            }

            return DnaLibraryName == dnaLibraryNameQualifierValuePair.DnaLibraryName &&
                this.QualifierName == dnaLibraryNameQualifierValuePair.QualifierName &&
                QualifierValue == dnaLibraryNameQualifierValuePair.QualifierValue;
        }

        public override int GetHashCode()
        {
            // The name hash is XORed with the qualifier and value hashes reduced modulo 509; those
            // remainders keep their sign, so each lies in -508..508.
            return DnaLibraryName.GetHashCode() ^ (this.QualifierName.GetHashCode() % 509) ^ (QualifierValue.GetHashCode() % 509);
        }

        /// <summary>
        /// Shared all-empty instance, equal by value to any new default-constructed one.
        /// </summary>
        public static readonly DnaLibraryQualifierInfo DEFAULT = new DnaLibraryQualifierInfo();
    }

    public class DnaLibraryQualifierInfoComnparer : IComparer<DnaLibraryQualifierInfo>
    {
        public int Compare(DnaLibraryQualifierInfo x, DnaLibraryQualifierInfo y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            // Compares the joined text of name, qualifier and value with culture-sensitive
            // string.Compare; nulls sort before non-null entries, and two nulls are equal.
            return string.Compare(x.DnaLibraryName + x.QualifierName + x.QualifierValue, y.DnaLibraryName + y.QualifierName + y.QualifierValue);
        }
    }
}
