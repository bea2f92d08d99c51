/*
 * Builds ontology models. PopulateModel turns specific traits, general traits and the rows that
 * map specific traits to general traits into a MemoryTraitOntologyModel, then spreads colours down
 * the hierarchy. GetParentSubTree copies one term and all of its ancestors out of an existing
 * model into a new, smaller model.
 */
using System.Collections.Generic;
using System.Drawing;
using NorveRel.QtlModels;


namespace NorveRel.TO
{
    public static class TOUtils
    {
        /// <summary>
        /// Black is used as the marker for a general trait with no colour.
        /// </summary>
        private static readonly Color NULL_COLOR = Color.FromArgb(0, 0, 0);
        /// <summary>
        /// Specific traits are added first, so a general trait with the same id replaces that
        /// entry. Each mapping row makes the general trait a parent of the specific trait, and
        /// repeated rows collapse in the set. Colours must be set before the model is built,
        /// because CalculateTraitColors inherits only from terms that are already coloured.
        /// </summary>
        public static ITraitOntologyModel PopulateModel(IEnumerable<GeneralTraitModel> generalTraits, IEnumerable<SpecificTraitModel> specificTraits, IEnumerable<TraitOntologyModel> traitMap)
        {
            var traitTermMap = new Dictionary<Qualara.Db.NumId, TraitTerm>();
            var termParents = new Dictionary<Qualara.Db.NumId, ICollection<Qualara.Db.NumId>>();
            foreach (var specificTrait in specificTraits)
            {
                traitTermMap[specificTrait.SpecificTraitId] = new TraitTerm()
                {
                    TraitId = specificTrait.SpecificTraitId,
                    Name = specificTrait.SpecificTraitName,
                    Description = specificTrait.Description
                };
            }
            foreach (var generalTrait in generalTraits)
            {
                var color = Color.FromArgb(generalTrait.R, generalTrait.G, generalTrait.B);
                // Mapping black to Color.Empty lets the trait take a colour from its parents later
                // instead of staying black.
                if (NULL_COLOR.Equals(color))
                {
                    color = Color.Empty;
                }
                traitTermMap[generalTrait.GeneralTraitId] = new TraitTerm()
                {
                    TraitId = generalTrait.GeneralTraitId,
                    Name = generalTrait.GeneralTraitName,
                    Description = generalTrait.Description,
                    Color =  color
                };
            }

            foreach (var ontologyModel in traitMap)
            {
                if (!termParents.TryGetValue(ontologyModel.SpecificTraitId,out var hashset))
                {
                    hashset = new HashSet<Qualara.Db.NumId>();
                    termParents[ontologyModel.SpecificTraitId] = hashset;

                }
                hashset.Add(ontologyModel.GeneralTraitId);
            }

            var model = new MemoryTraitOntologyModel(traitTermMap, termParents);
            model.CalculateTraitColors();
            return model;
        }

        /// <summary>
        /// Walks upward breadth-first from traitId and records each ancestor along with the parent
        /// edges between them. The new model holds the term objects returned by the source model.
        /// An unknown id gives an empty model.
        /// </summary>
        public static ITraitOntologyModel GetParentSubTree(ITraitOntologyModel model, Qualara.Db.NumId traitId)
        {
            var traitTermMap = new Dictionary<Qualara.Db.NumId, TraitTerm>();
            var termParents = new Dictionary<Qualara.Db.NumId, ICollection<Qualara.Db.NumId>>();
            var term = model.GetTerm(traitId);
            if (term != null)
            {
                var openList = new LinkedList<TraitTerm>();
                openList.AddFirst(term);
                var currentNode = openList.First;
                while (currentNode != null)
                {
                    term = currentNode.Value;
                    // A term reached again through a second child is not expanded again, which
                    // also stops cycles.
                    if (!traitTermMap.ContainsKey(term.TraitId))
                    {
                        traitTermMap[term.TraitId] = term;
                        foreach (var parentTerm in model.GetParents(term.TraitId))
                        {
                            openList.AddLast(parentTerm);
                            if (!termParents.TryGetValue(term.TraitId, out var hashset))
                            {
                                hashset = new HashSet<Qualara.Db.NumId>();
                                termParents[term.TraitId] = hashset;
                            }
                            hashset.Add(parentTerm.TraitId);
                        }
                    }
                    currentNode = currentNode.Next;
                    openList.RemoveFirst();
                }
            }
            return new MemoryTraitOntologyModel(traitTermMap, termParents);
        }
    }
}
