/*
 * Holds an in-memory trait ontology as three maps keyed by term id: the terms themselves, each
 * term's parent ids, and each term's child ids, which are derived by inverting the parent map.
 * Lookups walk these maps in either direction. GetChildren and GetParents return one level of
 * relatives, the KeepSelected methods filter items by whether their terms reach a selected term
 * through any number of levels, and GetRepresentativeParents climbs through parents of the same
 * colour. CalculateTraitColors changes the Color of uncolored terms in place by spreading colours
 * down from colored terms. A single shared instance is built lazily through GetInstance and
 * dropped by FlushTraitOntologyModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;
using Color = System.Drawing.Color;


namespace NorveRel.TO
{
    public class MemoryTraitOntologyModel : ITraitOntologyModel
    {
        public string Description { get; set; }

        /// <summary>
        /// Volatile, so a thread reading it outside the lock sees a fully built model once another
        /// thread has published it.
        /// </summary>
        private static volatile ITraitOntologyModel _instance = null;
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// Uses double-checked locking. The loader runs only inside the lock and only while no
        /// instance is held, so concurrent first calls load once. A loader that returns null leaves
        /// an empty model in place, so callers never get null back.
        /// </summary>
        public static ITraitOntologyModel GetInstance(Func<ITraitOntologyModel> loader)
        {
            var instance = _instance;
            if (instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = loader() ?? new MemoryTraitOntologyModel();
                    instance = _instance;
                }
            }
            return instance;
        }

        /// <summary>
        /// The next GetInstance call after this runs its loader again. References already handed
        /// out keep pointing at the old model.
        /// </summary>
        public static void FlushTraitOntologyModel()
        {
            lock (_instanceLock)
                _instance = null;
        }
        private readonly IDictionary<NumId, TraitTerm> terms;
        private readonly IDictionary<NumId, ICollection<NumId>> termParents;
        private readonly IDictionary<NumId, ICollection<NumId>> termChildren;
        
        /// <summary>
        /// Returns the live map rather than a copy, so changes made by the caller show up in every
        /// later lookup.
        /// </summary>
        public IDictionary<NumId, ICollection<NumId>> GetTermParents()
        {
            return termParents;
        }

        public int Count => terms.Count;

        /// <summary>
        /// This constructor builds an empty model with empty term, parent and child maps.
        /// </summary>
        public MemoryTraitOntologyModel()
        {
            terms = new Dictionary<NumId, TraitTerm>();
            termParents = new Dictionary<NumId, ICollection<NumId>>();
            termChildren = new Dictionary<NumId, ICollection<NumId>>();
        }

        /// <summary>
        /// Null maps become empty ones. Children are built by inverting the parent map: a term C
        /// with parents {A, B} is added to the child sets of both A and B. A parent id with no
        /// entry in terms still gets a child set.
        /// </summary>
        public MemoryTraitOntologyModel(IDictionary<NumId, TraitTerm> terms, IDictionary<NumId, ICollection<NumId>> termParents)
        {
            this.terms = terms ?? new Dictionary<NumId, TraitTerm>();
            this.termParents = termParents ?? new Dictionary<NumId, ICollection<NumId>>();
            this.termChildren = new SafeDictionary<NumId, ICollection<NumId>>(() => new HashSet<NumId>());
            foreach (var termParent in this.termParents)
            {
                foreach (var parentId in termParent.Value)
                {
                    this.termChildren[parentId].Add(termParent.Key);
                }
            }
        }

        public MemoryTraitOntologyModel(IEnumerable<TraitTerm> terms, IDictionary<NumId, ICollection<NumId>> termParents)
            : this(terms.ToDictionary(t => t.TraitId, t => t), termParents)
        {
        }

        public IEnumerable<TraitTerm> GetChildren(NumId parentId)
        {
            return GetRelation(parentId, termChildren, termParents);
        }

        public IEnumerable<TraitTerm> GetParents(NumId childId)
        {
            return GetRelation(childId, termParents, termChildren);
        }

        /// <summary>
        /// With a valid id, it returns the terms listed under that id in the direct map, skipping
        /// ids that have no term. With an invalid id, it returns every term that has no entry in
        /// the reverse map. For GetChildren, that means terms with no parent entry, which are the
        /// top-level terms. The result is lazy, so it reflects the maps at the time it is
        /// enumerated.
        /// </summary>
        private IEnumerable<TraitTerm> GetRelation(NumId traitId, IDictionary<NumId, ICollection<NumId>> direct, IDictionary<NumId, ICollection<NumId>> reverse)
        {
            if (traitId.IsValid)
            {
                if (direct.TryGetValue(traitId, out var termCollection))
                {
                    return termCollection.Select(c =>
                    {
                        if (terms.TryGetValue(c, out var child))
                        {
                            return child;
                        }

                        return null;
                    }).Where(t => t != null);
                }
                else
                {
                    return Enumerable.Empty<TraitTerm>();
                }
            }
            else
            {
                return
                    terms.Where(kvp => !reverse.ContainsKey(kvp.Key))
                        .Select(kvp => kvp.Value);
            }

        }

        public TraitTerm GetTerm(NumId termId)
        {
            return terms.TryGetValue(termId, out var t) ? t : null;
        }
        /// <summary>
        /// Does a breadth-first search from termId along termRelations and reports whether any
        /// reached id, including termId itself, is in targetTermIds. Example over parents C→{B},
        /// B→{A} with targets {A}: C is expanded to B, B to A, and A matches, so the result is
        /// true. The closed set stops cycles from looping forever.
        /// </summary>
        private bool FindRelation(NumId termId, ICollection<NumId> targetTermIds, IDictionary<NumId, ICollection<NumId>> termRelations)
        {
            var closedSet = new HashSet<NumId>();
            var openList = new LinkedList<NumId>();
            openList.AddFirst(termId);
            while (openList.Count > 0)
            {
                var current = openList.First.Value;
                if (targetTermIds.Contains(current))
                {
                    return true;
                }

                openList.RemoveFirst();
                if (closedSet.Add(current))
                {
                    if (termRelations.TryGetValue(current, out var termRelationCollection))
                    {
                        foreach (var relationCollection in termRelationCollection)
                        {
                            openList.AddLast(relationCollection);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A null selection means no filter, and the items come back unchanged. Otherwise an item
        /// is kept when one of its terms is a selected term or has one as an ancestor.
        /// </summary>
        public IEnumerable<T> KeepSelectedParents<T>(IEnumerable<T> items, Func<T, IEnumerable<NumId>> termIdAccessor, IEnumerable<NumId> selectedTermIds)
        {
            return selectedTermIds != null
                ? DoKeepSelectedRelations(items, termIdAccessor, selectedTermIds, termParents)
                : items;
        }

        /// <summary>
        /// Same as KeepSelectedParents, but the search goes down through descendants instead of up
        /// through ancestors.
        /// </summary>
        public IEnumerable<T> KeepSelectedChildren<T>(IEnumerable<T> items, Func<T, IEnumerable<NumId>> termIdAccessor, IEnumerable<NumId> selectedTermIds)
        {
            return selectedTermIds != null
                ? DoKeepSelectedRelations(items, termIdAccessor, selectedTermIds, termChildren)
                : items;
        }

        /// <summary>
        /// Runs lazily because of yield. Within one enumeration, the search result for each term id
        /// is cached, so items that share terms search only once. An item whose accessor returns
        /// null or no ids is never yielded.
        /// </summary>
        private IEnumerable<T> DoKeepSelectedRelations<T>(IEnumerable<T> items, Func<T, IEnumerable<NumId>> termIdAccessor, [NotNull] IEnumerable<NumId> selectedTermIds, IDictionary<NumId, ICollection<NumId>> termRelations)
        {
            var selectedSet = new HashSet<NumId>(selectedTermIds);
            var results = new Dictionary<NumId, bool>();
            foreach (var item in items)
            {
                var termIds = termIdAccessor(item);
                var found = false;
                if (termIds != null)
                {
                    foreach (var termId in termIds)
                    {
                        // A cached true result stops the loop with found true, so the item
                        // is yielded.
                        if (results.TryGetValue(termId, out found) && found)
                        {
                            break;
                        }
                        // A cached false result also falls through to here, so that term id is
                        // searched again.
                        found = FindRelation(termId, selectedSet, termRelations);
                        results[termId] = found;
                        if (found)
                            break;
                    }
                }
                if (found)
                    yield return item;
            }
        }

        /// <summary>
        /// Climbs from each known trait through parents that have the same colour. A trait with no
        /// same-coloured parent becomes the representative for its colour, and a later one for the
        /// same colour replaces an earlier one. Ids with no term are skipped. Uncoloured traits
        /// climb uncoloured parents, because two Color.Empty values are equal.
        /// </summary>
        public IEnumerable<TraitTerm> GetRepresentativeParents(IEnumerable<NumId> traitIds)
        {
            var colorToTraitDict = new Dictionary<Color, TraitTerm>();
            // The list works as a queue. It is seeded with the starting terms, and parents are
            // appended to its end as they are found.
            var visited = new LinkedList<TraitTerm>(traitIds.Select(traitId => new {traitId, t = GetTerm(traitId) }).Where(a => a.t != null).Select(a => a.t));
            var currentNode = visited.First;
            var queuedIds = new HashSet<NumId>();
            
            while (currentNode != null)
            {
                var trait = currentNode.Value;
                var hasParent = false;
                foreach (var parent in GetParents(trait.TraitId).Where(p => Equals(p.Color, trait.Color)))
                {
                    hasParent = true;
                    // queuedIds keeps a parent reached by several paths from being queued more
                    // than once.
                    if (queuedIds.Add(parent.TraitId))
                        visited.AddLast(parent);
                }
                if (!hasParent)
                    colorToTraitDict[trait.Color] = trait;
                currentNode = currentNode.Next;
                // currentNode has already moved on, so removing the head only drops the trait that
                // was just handled.
                visited.RemoveFirst();
            }
            return colorToTraitDict.Values;
        }

        /// <summary>
        /// Returns the live term map rather than a copy.
        /// </summary>
        public IDictionary<NumId, TraitTerm> GetTerms()
        {
            return terms;
        }

        /// <summary>
        /// A breadth-first pass starting from every coloured term at once. Each round gives
        /// uncoloured children of the previous frontier the colour of a path that reaches them, and
        /// those children become the next frontier. A term that is coloured is no longer
        /// Color.IsEmpty, so it is never coloured again. The loop ends when a round colours
        /// nothing.
        /// </summary>
        public void CalculateTraitColors()
        {
            var colorPaths = new List<ColorPath>(terms.Values.Where(t => !t.Color.IsEmpty).Select(t => new ColorPath(t.Color, 0, t.TraitId)));
            var pathDict = new Dictionary<NumId, TraitPathElement>();
            while (colorPaths.Count > 0)
            {
                foreach (var previousPath in colorPaths)
                {
                    // Every path in one round has the same length: 0 at the start, then 1, then 2,
                    // and so on.
                    var nextPathLength = previousPath.Length + 1;
                    foreach (var child in GetChildren(previousPath.TraitId).Where(c => c.Color.IsEmpty).ToList())
                    {
                        if (!pathDict.TryGetValue(child.TraitId, out var trailPathElem))
                        {
                            trailPathElem = new TraitPathElement() {Paths = new List<ColorPath>(), Term = child};
                            pathDict[child.TraitId] = trailPathElem;
                        }
                        trailPathElem.Paths.Add(new ColorPath(previousPath.Color, nextPathLength, child.TraitId));
                    }
                }

                colorPaths.Clear();

                // Because all lengths in a round are equal, the strict comparison keeps the first
                // path added. Example: red R and blue B both have child X, and R comes first in
                // the frontier; X gets length-1 paths from both and becomes red.
                foreach (var pathElem in pathDict.Values)
                {
                    var shortestPath = new ColorPath(Color.Empty, int.MaxValue, NumId.INVALID_ID);
                    var pathCount = pathElem.Paths.Count;
                    if (pathCount > 0)
                    {
                        if (pathCount == 1)
                        {
                            shortestPath = pathElem.Paths[0];
                        }
                        else
                        {
                            foreach (var p in pathElem.Paths)
                            {
                                if (p.Length < shortestPath.Length)
                                    shortestPath = p;
                            }
                        }
                    }
                    if (shortestPath.TraitId.IsValid)
                    {
                        pathElem.Term.Color = shortestPath.Color;
                        colorPaths.Add(shortestPath);
                    }
                }
                pathDict.Clear();
            }
        }
        /// <summary>
        /// A candidate colour for a term, with its distance in edges from the coloured term where
        /// it started.
        /// </summary>
        private struct ColorPath
        {
            public Color Color;
            public int Length;
            public NumId TraitId;

            public ColorPath(Color color, int length, NumId traitId)
            {
                Color = color;
                Length = length;
                TraitId = traitId;
            }
        }
        /// <summary>
        /// Groups the candidate paths that reach one uncoloured term during one round.
        /// </summary>
        private struct TraitPathElement
        {
            public TraitTerm Term;
            public IList<ColorPath> Paths;
        }
    }
}
