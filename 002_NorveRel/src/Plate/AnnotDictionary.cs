/*
 * Groups genes so that each gene number maps to a list holding the gene itself first, followed by
 * the genes on the same strand whose spans overlap it. BuildIndex feeds genes one at a time into
 * InsertIntoStackIndex, keeping a separate running "furthest-reaching gene" for each strand. Merge
 * combines two indexes, preferring one that is marked complete.
 */
using System.Collections.Generic;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Plate
{
    public class AnnotDictionary
    {
        private readonly IDictionary<NumId, IList<GeneCoords>> stackedAnnotIndex; // Maps each gene to itself and the genes overlapping it.
        public readonly bool IsComplete; // Whether the dictionary is a complete data set.

        /// <summary>
        /// Returns null for an unknown gene number, so callers must check before using the list.
        /// </summary>
        public IList<GeneCoords> this[NumId geneNo]
        {
            get
            {
                stackedAnnotIndex.TryGetValue(geneNo, out IList<GeneCoords> retval);
                return retval; // or null if not found
            }
        }

        public AnnotDictionary(IDictionary<NumId, IList<GeneCoords>> index, bool isComplete)
        {
            stackedAnnotIndex = index;
            IsComplete = isComplete;
        }

        public AnnotDictionary() : this(new Dictionary<NumId, IList<GeneCoords>>(), false)
        {
        }

        public int Count => stackedAnnotIndex.Count;

        /// <summary>
        /// This method takes a collection of GeneCoords and returns a dictionary of geneNos and a list of GeneCoords. Within each gene's list are the gene
        /// and the genes on the same strand whose spans overlap it.
        /// </summary>
        public static AnnotDictionary BuildIndex(IEnumerable<GeneCoords> annots, bool isComplete)
        {
            if (annots == null)
                return null;
            // Each strand keeps its own tracker, so genes on different strands are never stacked
            // together.
            GeneCoords firstAnnot = null, firstRev = null;
            var stackedIndex = new Dictionary<NumId, IList<GeneCoords>>();
            foreach (var gene in annots)
            {
                if (gene.Span.IsDir)
                {
                    InsertIntoStackIndex(gene, ref firstRev, stackedIndex);
                }
                else
                {
                    InsertIntoStackIndex(gene, ref firstAnnot, stackedIndex);
                }
            }
            return new AnnotDictionary(stackedIndex, isComplete);
        }

        /// <summary>
        /// Each gene's own list ends up as: itself, the earlier overlapping genes from the
        /// tracker's list, the tracker, then the later ones. Example: A[0,100], B[10,50], C[60,120]
        /// gives B→[B,A] and C→[C,A]. A ends with [A,B,C], and the tracker moves to C because 120 ≥
        /// 100.
        /// </summary>
        private static void InsertIntoStackIndex(GeneCoords gene, ref GeneCoords firstGene, IDictionary<NumId, IList<GeneCoords>> stackedIndex)
        {
            List<GeneCoords> stackGenes = new List<GeneCoords> { gene };
            int geneLeft;
            geneLeft = gene.Span.Left;
            // Only genes recorded in the tracker's list are checked for overlap, so genes must
            // arrive ordered by left coordinate for the lists to be complete.
            if (firstGene != null && firstGene.Span.Right > geneLeft)
            {
                var innerGenes = stackedIndex[firstGene.GeneNo];
                var i = 1;
                // Entries starting at or before the tracker are placed ahead of it in the new
                // list, which keeps start order.
                while (i < innerGenes.Count && innerGenes[i].Span.Left <= firstGene.Span.Left)
                {
                    if (innerGenes[i].Span.Right >= geneLeft)
                    {
                        stackedIndex[innerGenes[i].GeneNo].Add(gene);
                        stackGenes.Add(innerGenes[i]);
                    }
                    i++;
                }
                stackGenes.Add(firstGene);
                while (i < innerGenes.Count)
                {
                    if (innerGenes[i].Span.Right >= geneLeft)
                    {
                        stackedIndex[innerGenes[i].GeneNo].Add(gene);
                        stackGenes.Add(innerGenes[i]);
                    }
                    i++;
                }
                // Overlap with the tracker is appended to its own list, so later genes can find
                // this one through it.
                innerGenes.Add(gene);
            }
            // Dictionary.Add throws if the same gene number appears twice.
            stackedIndex.Add(gene.GeneNo, stackGenes);
            // Using ≥ lets a later gene with an equal right end take over as tracker.
            if (firstGene == null || gene.Span.Right >= firstGene.Span.Right)
            {
                firstGene = gene;
            }
        }

        /// <summary>
        /// This merges one index into another.
        /// </summary>
        public static AnnotDictionary Merge(AnnotDictionary a, AnnotDictionary b)
        {
            var x = a?.stackedAnnotIndex;
            var y = b?.stackedAnnotIndex;
            // A null side yields the other dictionary unchanged, and a complete one is returned
            // whole without merging.
            if (x == null) return b;
            if (y == null) return a;
            if (a.IsComplete) return a;
            if (b.IsComplete) return b;
            var s = new Dictionary<NumId, IList<GeneCoords>>();
            foreach (var kv in x)
            {
                // Lists are shared, not copied, so the additions below also change a's own lists.
                s.Add(kv.Key, kv.Value);
            }
            foreach (var kv in y)
            {
                if (x.TryGetValue(kv.Key, out IList<GeneCoords> x2))
                {
                    foreach (var gc in kv.Value)
                    {
                        // If not already contained in the left list, add it there.
                        var found = false;
                        foreach (var gc2 in x2)
                        {
                            // Genes are matched by gene number only; duplicates from b are
                            // skipped.
                            if (gc2.GeneNo == gc.GeneNo) { found = true; break; }
                        }
                        if (!found) { x2.Add(gc); }
                    }
                }
                else
                {
                    s.Add(kv.Key, kv.Value);
                }
            }
            // Both inputs are incomplete by this point, so the result is marked incomplete.
            return new AnnotDictionary(s, a.IsComplete || b.IsComplete);
        }
    }
}
