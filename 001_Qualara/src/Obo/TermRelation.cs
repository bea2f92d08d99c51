/*
 * A typed link to another term, identified by its id. Equality and the hash code use both
 * OtherTermId and Type, compared with case sensitivity. The constants name the standard relation
 * types that IsParent checks.
 */
using System;

namespace Qualara.Obo
{
    public class TermRelation : IEquatable<TermRelation>
    {
        public const string IS_A = "is_a";
        public const string HAS_PART = "has_part";
        public const string PART_OF = "part_of";

        public string OtherTermId { get; set; }

        public string Type { get; set; }


        /// <summary>
        /// Both strings start empty so that Equals and GetHashCode can call methods on them without
        /// a null check.
        /// </summary>
        public TermRelation()
        {
            OtherTermId = string.Empty;
            Type = string.Empty;
        }

        /// <summary>
        /// The comparison ignores case, unlike Equals. Only is_a and part_of count as parent
        /// relations. has_part does not.
        /// </summary>
        public bool IsParent => IS_A.Equals(Type, StringComparison.InvariantCultureIgnoreCase) || PART_OF.Equals(Type, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Passing null throws, because other.OtherTermId is read directly. Setting either property
        /// to null also makes this method throw.
        /// </summary>
        public bool Equals(TermRelation other)
        {
            return OtherTermId.Equals(other.OtherTermId) && Type.Equals(other.Type);
        }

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

            return obj is TermRelation && Equals(obj as TermRelation);
        }

        public override int GetHashCode()
        {
            // Multiplying the id hash by 571 before the XOR keeps pairs with swapped values apart:
            // id "a" with type "b" hashes differently from id "b" with type "a".
            return (OtherTermId.GetHashCode() * 571) ^ Type.GetHashCode();
        }
    }
}
