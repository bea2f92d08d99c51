/*
 * Client-side GC content access: each member sends one request through the inherited Send and
 * returns a field of the reply.
 */
using Qualara.Db;
using NorveRel.Sequence;
using System.Collections.Generic;
using EvtaTo.Tree;
using Qualara.Exceptions;
using NorveRel.CommonModels;

namespace EvtaTo.Sequence
{
    public class WebSequenceGcDao : QualaraWebDao, ISequenceGcDao
    {
        /// <summary>
        /// Every read of this property makes a server call. Nothing is cached.
        /// </summary>
        public bool IsGcAvailable
        {
            get
            {
                var request = new GetGcAvailability();
                return Send<GetGcAvailabilityResponse, GetGcAvailability>(request).IsAvailable;
            }
        }

        public GcHistogram GetGcContent(NumId genomeDnaId)
        {
            var request = new GetGenomeGcContent { GenomeDnaId = genomeDnaId };
            return Send<GetGenomeGcContentResponse, GetGenomeGcContent>(request).Result;
        }

        /// <summary>
        /// loadHeadersOnly is passed to the server as LoadHeadersOnly.
        /// </summary>
        public ICollection<GcHistogramWithIds> LoadGcHistogramsForMapSet(NumId mapSetId, bool loadHeadersOnly)
        {
            var request = new GetMapSetGcContent { MapSetId = mapSetId, LoadHeadersOnly = loadHeadersOnly };
            return Send<GetMapSetGcContentResponse, GetMapSetGcContent>(request).Result;
        }
    }
}
