/*
 * Declares read access to the trait ontology: terms by NumId, navigation between parents and
 * children, a filter over selected terms, and a pass that sets trait colors.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.TO
{
    /// <summary>
    /// The trait ontology: its terms and the parent links between them.
    /// </summary>
    public interface ITraitOntologyModel
    {
        string Description { get; set; }
        int Count { get; }
        TraitTerm GetTerm(NumId termId);
        IDictionary<NumId, TraitTerm> GetTerms();
        /// <summary>
        /// Maps each term id to the ids of its parent terms.
        /// </summary>
        IDictionary<NumId, ICollection<NumId>> GetTermParents();
        IEnumerable<TraitTerm> GetChildren(NumId parentId);
        IEnumerable<TraitTerm> GetParents(NumId childId);
        IEnumerable<TraitTerm> GetRepresentativeParents(IEnumerable<NumId> traitIds);
        /// <summary>
        /// Works on any item type: termIdAccessor reads each item's term ids, and these are set
        /// against selectedTermIds.
        /// </summary>
        IEnumerable<T> KeepSelectedChildren<T>(IEnumerable<T> items, Func<T, IEnumerable<NumId>> termIdAccessor, IEnumerable<NumId> selectedTermIds);
        void CalculateTraitColors();
    }
}
