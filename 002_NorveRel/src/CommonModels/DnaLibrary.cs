/*
 * Describes a DNA library by id, name, organism, description, creation date and run id, with value
 * equality over all six fields and a shared comparer that sorts by name. The setters are private
 * and no member changes the fields after construction, so hash codes stay stable when instances
 * are used as keys. The shorter constructors fill ids with NumId.INVALID_ID, text with empty
 * strings and the date with DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class DnaLibrary : IEquatable<DnaLibrary>
    {
        public NumId DnaLibraryId { get; private set; }
        public string LibraryName { get; private set; }
        public NumId OrganismId { get; private set; }
        public string Description { get; private set; }
        public DateTime CreatedDate { get; private set; }
        public NumId RunId { get; private set; }

        public DnaLibrary()
        {
            DnaLibraryId = NumId.INVALID_ID;
            LibraryName = string.Empty;
            OrganismId = NumId.INVALID_ID;
            Description = string.Empty;
            CreatedDate = DateTime.MinValue;
            RunId = NumId.INVALID_ID;
        }

        public DnaLibrary(string libraryName)
        {
            DnaLibraryId = NumId.INVALID_ID;
            LibraryName = libraryName;
            OrganismId = NumId.INVALID_ID;
            Description = string.Empty;
            CreatedDate = DateTime.MinValue;
            RunId = NumId.INVALID_ID;
        }

        public DnaLibrary(string libraryName, string description)
        {
            DnaLibraryId = NumId.INVALID_ID;
            LibraryName = libraryName;
            OrganismId = NumId.INVALID_ID;
            Description = description;
            CreatedDate = DateTime.MinValue;
            RunId = NumId.INVALID_ID;
        }

        public DnaLibrary(NumId dnaLibraryId, string libraryName, NumId organismId, string description, DateTime createdDate, NumId runId)
        {
            DnaLibraryId = dnaLibraryId;
            LibraryName = libraryName;
            OrganismId = organismId;
            Description = description;
            CreatedDate = createdDate;
            RunId = runId;
        }

        /// <summary>
        /// After the null and same-reference checks, any DnaLibrary, including a derived one, is
        /// compared field by field.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The type check guards the typed Equals.
            return obj is DnaLibrary && Equals((DnaLibrary)obj);
        }

        public bool Equals(DnaLibrary other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Static object.Equals handles null fields, so two null names count as equal.
            return Equals(DnaLibraryId, other.DnaLibraryId) &&
                Equals(LibraryName, other.LibraryName) &&
                Equals(OrganismId, other.OrganismId) &&
                Equals(Description, other.Description) &&
                Equals(CreatedDate, other.CreatedDate) &&
                Equals(RunId, other.RunId);
        }

        /// <summary>
        /// Calls GetHashCode on LibraryName and Description, so both must be non-null for an
        /// instance to be hashed; the shorter constructors set Description to empty but pass
        /// libraryName through as given.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = DnaLibraryId.GetHashCode();
            // Each step multiplies the running hash by 643 and XORs in the next field, so field
            // order matters; overflow wraps in C#'s default unchecked context.
            hashCode = (hashCode * 643) ^ LibraryName.GetHashCode();
            hashCode = (hashCode * 643) ^ OrganismId.GetHashCode();
            hashCode = (hashCode * 643) ^ Description.GetHashCode();
            hashCode = (hashCode * 643) ^ CreatedDate.GetHashCode();
            hashCode = (hashCode * 643) ^ RunId.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Orders by LibraryName with the invariant culture; a null library sorts before any
        /// non-null one, and two nulls are equal.
        /// </summary>
        private class DnaLibraryNameComparer : IComparer<DnaLibrary>
        {
            public int Compare(DnaLibrary x, DnaLibrary y)
            {
                if (x == null)
                {
                    if (y != null)
                    {
                        return -1;
                    }
                    return 0;
                }

                if (y == null)
                {
                    return 1;
                }

                return String.Compare(x.LibraryName, y.LibraryName, StringComparison.InvariantCulture);
            }
        }

        /// <summary>
        /// Shared instance to pass to sorting, e.g. List.Sort(DnaLibrary.LibraryNameComparer).
        /// </summary>
        public static IComparer<DnaLibrary> LibraryNameComparer = new DnaLibraryNameComparer();
    }
}
