using Qualara.Db;
using System.Collections.Generic;
using NorveRel.CommonModels;

namespace NorveRel.Sequence
{
    /// <summary>
    /// Gives access to GC content histograms.
    /// </summary>
    public interface ISequenceGcDao : IDao
    {
        /// <summary>
        /// Check this before asking for GC content.
        /// </summary>
        bool IsGcAvailable { get; }
        GcHistogram GetGcContent(NumId genomeDnaId);

        /// <summary>
        /// Loads the mapset GC Content 
        /// </summary>
        /// <param name="mapSetId">Id of the mapset.</param>
        /// <param name="loadHeadersOnly">is loading headets only means no need to load the data - only metadata.</param>
        /// <returns>List of GC histogram with names, genomeDnaId and mapSetId.</returns>
        ICollection<GcHistogramWithIds> LoadGcHistogramsForMapSet(NumId mapSetId, bool loadHeadersOnly);
    }
}
