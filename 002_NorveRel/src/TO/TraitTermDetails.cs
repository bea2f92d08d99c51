/*
 * Bundles what is known about one trait term: synonyms, parent, child and other relations, colour
 * values, whether it is a study trait, and cross-references. The constructors fill in the lists,
 * and the optional cross-reference list is set by chaining to the shorter constructor. Equality
 * compares only the id and the four list properties. The hash uses only the id, so objects that
 * are equal always hash the same.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Obo;


namespace NorveRel.TO
{
    public class TraitTermDetails : IEquatable<TraitTermDetails>
    {
        public NumId TraitTermId { get; set; }
        public IList<TermSynonym> TermSynonyms { get; set; }
        public IList<TraitTermRelation> ParentTermRelations { get; set; }
        public IList<TraitTermRelation> ChildTermRelations { get; set; }
        public IList<TraitTermRelation> OtherTermRelations { get; set; }

        public ICollection<int> ColorValues { get; set; }
        public bool IsStudyTrait { get; set; }
        public IList<TraitTermXRef> TermXrefs { get; set; }

        public TraitTermDetails()
        {
        }

        public TraitTermDetails(IList<TermSynonym> termSynonyms, IList<TraitTermRelation> parentTermRelations, IList<TraitTermRelation> childTermRelations, IList<TraitTermRelation> otherTermRelations)
        {
            TermSynonyms = termSynonyms;
            ParentTermRelations = parentTermRelations;
            ChildTermRelations = childTermRelations;
            OtherTermRelations = otherTermRelations;
        }

        public TraitTermDetails(IList<TermSynonym> termSynonyms, IList<TraitTermRelation> parentTermRelations, IList<TraitTermRelation> childTermRelations, IList<TraitTermRelation> otherTermRelations, IList<TraitTermXRef> dbXrefs) : this(termSynonyms, parentTermRelations, childTermRelations, otherTermRelations)
        {
            TermXrefs = dbXrefs;
        }

        /// <summary>
        /// Each list is compared with object.Equals, which calls that list's own Equals; for
        /// List&lt;T&gt;, that means both sides must be the same instance. ColorValues,
        /// IsStudyTrait and TermXrefs play no part in equality.
        /// </summary>
        public bool Equals(TraitTermDetails other)
        {
            return
                Equals(TraitTermId, other.TraitTermId) &&
                Equals(TermSynonyms, other.TermSynonyms) &&
                Equals(ParentTermRelations, other.ParentTermRelations) &&
                Equals(ChildTermRelations, other.ChildTermRelations) &&
                Equals(OtherTermRelations, other.OtherTermRelations);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The type test makes objects of other types unequal instead of passing null to the
            // typed overload.
            return obj is TraitTermDetails && Equals(obj as TraitTermDetails);
        }

        public override int GetHashCode()
        {
            return TraitTermId.GetHashCode();
        }
    }
}
