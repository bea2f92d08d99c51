/*
 * Pairs a trait term with the kind of relation it has to another term. Two relations are equal
 * when both the term and the relation kind are equal, and the hash mixes the hashes of both.
 */
using System;
using Qualara.Obo;


namespace NorveRel.TO
{
    public class TraitTermRelation : IEquatable<TraitTermRelation>
    {
        public TraitTerm TraitTerm { get; set; }
        public TermRelation TermRelation { get; set; }

        public TraitTermRelation()
        {
        }

        public TraitTermRelation(TraitTerm traitTerm, TermRelation termRelation)
        {
            TraitTerm = traitTerm;
            TermRelation = termRelation;
        }

        public bool Equals(TraitTermRelation other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return TraitTerm.Equals(other.TraitTerm) && TermRelation.Equals(other.TermRelation);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj is TraitTermRelation && Equals(obj as TraitTermRelation);
        }

        public override int GetHashCode()
        {
            // Multiplying by 661 before the XOR keeps swapped hash values from cancelling out.
            return TraitTerm.GetHashCode() * 661 ^ TermRelation.GetHashCode();
        }
    }
}
