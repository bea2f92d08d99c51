/*
 * Holds the list of genes loaded for a nucleotide range.
 */
using System.Collections.Generic;
using EvvoLia.Annotation;

namespace Garvanor.Tracks.Annot
{
    class LoadNucRangeResult
    {
        public IList<GeneCoords> Genes;
    }
}
