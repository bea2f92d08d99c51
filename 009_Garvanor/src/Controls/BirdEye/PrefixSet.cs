/*
 * Gives three string fields value equality, so instances with equal Contig, Name and Accession
 * compare equal and hash alike.
 */
using System;

namespace Garvanor.Controls.BirdEye
{
    public class PrefixSet
    {
        public string Contig { get; set; }
        public string Name { get; set; }
        public string Accession { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type must match, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PrefixSet)obj);
        }

        protected bool Equals(PrefixSet other)
        {
            // The comparison is ordinal, and two null fields count as equal.
            return string.Equals(Contig, other.Contig) && (string.Equals(Name, other.Name)) && string.Equals(Accession, other.Accession);
        }

        public override int GetHashCode()
        {
            // Null fields hash as 0, and multiplying by 397 before each XOR makes swapped values
            // hash differently.
            return ((Contig != null ? Contig.GetHashCode() : 0) * 397 ^ (Name != null ? Name.GetHashCode() : 0)) * 397 ^ (Accession != null ? Accession.GetHashCode() : 0);
        }
    }
}
