using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace EvvoLia.Annotation
{
    public static class GeneCoordsExtensions
    {
        /// <summary>
        /// The exons, of the genes whose span touches the range, that touch the range themselves
        /// (shared ends count); genes or exons with no valid span are skipped.
        /// </summary>
        public static IEnumerable<Exon> FindGeneExonsThatTouchRange(this IEnumerable<GeneCoords> genes, Interval range)
        {
            return genes
                .Where(gene => gene?.Span != null && range.Overlaps(gene.Span) && gene.Exons != null)
                .SelectMany(gene => gene.Exons)
                .Where(exon => exon != null && range.Overlaps(exon));
        }
    }
}
