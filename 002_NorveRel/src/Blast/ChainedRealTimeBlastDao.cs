/*
 * Implements the real-time BLAST data interface as a chain over other implementations of the same
 * interface. Each method wraps the matching interface call in a lambda and passes it to the base
 * class's Execute. The arguments reach each underlying dao untouched, and whatever Execute returns
 * is returned as is.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Blast
{
  /// <summary>
  /// Dao which chains additional data onto the underlying Daos.
  /// </summary>
  public class ChainedRealTimeBlastDao : ChainedDao<IRealTimeBlastDao>, IRealTimeBlastDao
  {
    /// <summary>C'tor.</summary>
    public ChainedRealTimeBlastDao (params IRealTimeBlastDao[] daos) : base(daos) { }

    public BlastGenomeInfo GetBlastGenome()
    {
      return Execute(d => d.GetBlastGenome());
    }

    public IList<BlastGenomeDnaInfo> GetGenomeDnaInfoForDnaId(IList<NumId> distinctIds)
    {
      return Execute(d => d.GetGenomeDnaInfoForDnaId(distinctIds));
    }

    public IList<BlastAnnotationInfo> GetAnnotInfoForAnnotId(List<NumId> distinctAnnotIds)
    {
      return Execute(d => d.GetAnnotInfoForAnnotId(distinctAnnotIds));
    }

    public bool GetGenomeDnaInfo(IList<BlastResult> blastResults)
    {
      return Execute(d => d.GetGenomeDnaInfo(blastResults));
    }

    public IList<BlastResult> GetAnnotationInfo(IList<BlastResult> blastResults)
    {
      return Execute(d => d.GetAnnotationInfo(blastResults));
    }
  }
}
