/*
 * Groups genes into one locus sorted by span start, with Span as the union of all the gene spans.
 * With no genes, Span stays default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoLia.Slim
{
    public class LocusSlim
    {
        public string Name { get; }

        public IReadOnlyList<GeneSlim> Genes { get; }

        public IntervalStruct Span { get; }

        public LocusSlim(IEnumerable<GeneSlim> genes)
        {
            var geneList = genes.ToList();
            // The name comes from the first named gene in input order, since it is picked before
            // sorting.
            Name = geneList.FirstOrDefault(g => g.Name != null)?.Name;
            geneList.Sort((x, y) => x.Coords.Span.Left - y.Coords.Span.Left);
            Genes = geneList;
            if (geneList.Count > 0)
            {
                IntervalStruct span = geneList[0].Coords.Span;
                foreach (var g in geneList)
                    span = span.Union(g.Coords.Span);
                Span = span;
            }
        }
    }
}
