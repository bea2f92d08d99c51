/*
 * Declares lookups that add genome, genome DNA and annotation information to BLAST results, keyed
 * either by id lists or by a given list of results.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Blast {
    public interface IRealTimeBlastDao : IDao {
        BlastGenomeInfo GetBlastGenome();
        IList<BlastGenomeDnaInfo> GetGenomeDnaInfoForDnaId(IList<NumId> genomeDnaNumIds);
        IList<BlastAnnotationInfo> GetAnnotInfoForAnnotId(List<NumId> annotIds);
        bool GetGenomeDnaInfo(IList<BlastResult> blastResults);
        IList<BlastResult> GetAnnotationInfo(IList<BlastResult> blastResults);
    }
}
