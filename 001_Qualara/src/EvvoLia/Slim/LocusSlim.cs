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

        /// <summary>
        /// Name is the first non-null gene name in input order, taken before sorting.
        /// </summary>
        public LocusSlim(IEnumerable<GeneSlim> genes)
        {
            var genes1 = genes.ToList();
            Name = genes1.FirstOrDefault(g => g.Name != null)?.Name;
            genes1.Sort((x, y) => x.Coords.Span.Left - y.Coords.Span.Left);
            Genes = genes1;
            if (genes1.Count > 0)
            {
                // With no genes, Span stays default.
                IntervalStruct span = genes1[0].Coords.Span;
                foreach (var g in genes1)
                    span = span.Union(g.Coords.Span);
                Span = span;
            }
        }
    }
}
