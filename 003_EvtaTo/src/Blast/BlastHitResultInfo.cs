/*
 * Wire form of one BLAST hit that refers to its aligned sequence and its map by id instead of
 * embedding them. WebBlastDetailsDao resolves those ids against the lists in the same response.
 */
using System.Runtime.Serialization;
using NorveRel.Plate;
using Qualara.Db;

namespace EvtaTo.Blast
{
    /// <summary>
    /// Serializable form of a BLAST hit result.
    /// </summary>
    [DataContract]
    public class BlastHitResultInfo
    {
        [DataMember(Order = 1, IsRequired = true)]
        public BlastHit Hit { get; set; }

        /// <summary>
        /// A null id leaves the matching object unset on the resolved hit.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public NumId? AlignedSeqId { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public NumId? MapId { get; set; }
    }
}
