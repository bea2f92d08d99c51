/*
 * Request and response contracts for loading everything the BLAST results form needs in one call.
 * The response returns the run, aligned sequences, map list, annotations and hit results, and each
 * of these is optional. WebBlastDetailsDao copies the first four into a BlastDetailsUpdate and
 * builds full hits by matching each hit's MapId and AlignedSeqId against MapList and Sequences.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Blast;
using NorveRel.Plate;
using NorveRel.Tree;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Request mapping and response mapping classes for web LoadBlastDetails service.
    /// </summary>
    [Route("/blast/details")]
    [DataContract]
    [Api("Loads a combination of items needed by the new BLAST results form.")]
    public class LoadBlastDetails
    {
        [DataMember(Order = 1)]
        public BlastDetailsRequest Request { get; set; }
    }

    [DataContract]
    public class LoadBlastDetailsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        public BlastRun BlastRun { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public IList<BlastAlignedSequenceUpdate> Sequences { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        public MapItemList MapList { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        public ICollection<BlastAnnotInfo> Annots { get; set; }

        /// <summary>
        /// Hits carry only ids, so they can be resolved only against the MapList and Sequences sent
        /// in this same response.
        /// </summary>
        [DataMember(Order = 6, IsRequired = false)]
        public IList<BlastHitResultInfo> HitResults { get; set; }
    }
}
