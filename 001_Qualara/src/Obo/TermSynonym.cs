/*
 * A synonym for a term, with equality and hashing based on Name, Scope and Type. The list of
 * cross-references plays no part in identity.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Obo
{
    public class TermSynonym : IEquatable<TermSynonym>
    {
        public string Name { get; set; }

        public string Scope { get; set; }

        public string Type { get; set; }

        public IList<DbXref> Xrefs { get; set; }

        /// <summary>
        /// Every string starts empty and Xrefs starts as an empty list, so a new instance can be
        /// compared, hashed and appended to without null checks.
        /// </summary>
        public TermSynonym()
        {
            Name = string.Empty;
            Scope = string.Empty;
            Type = string.Empty;
            Xrefs = new List<DbXref>();
        }

        /// <summary>
        /// Passing null throws. Null properties are compared safely, because the static
        /// object.Equals is used.
        /// </summary>
        public bool Equals(TermSynonym other)
        {
            return Equals(Name, other.Name) && Equals(Scope, other.Scope) && Equals(Type, other.Type);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is TermSynonym && Equals(other as TermSynonym);
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 571 and then XORs in the next hash, so field order affects
            // the result. Overflow wraps silently in unchecked arithmetic.
            return ((Name.GetHashCode() * 571) ^ Scope.GetHashCode()) * 571 ^ Type.GetHashCode();
        }
    }
}
