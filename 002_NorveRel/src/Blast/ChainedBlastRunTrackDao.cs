/*
 * Implements the BLAST run track data interface by forwarding every call to a chain of underlying
 * implementations. Each method passes its arguments unchanged into the base class's Execute as a
 * lambda, so how the chained results are picked or combined is decided there, not here.
 */
using Qualara.Db;
using NorveRel.Plate;

namespace NorveRel.Blast
{

  /// <summary>
  /// Dao which chains additional data onto the underlying Daos.
  /// </summary>
  public class ChainedBlastRunTrackDao : ChainedDao<IBlastRunTrackDaoInternal>, IBlastRunTrackDaoInternal
  {
    /// <summary>
    /// Creates a chain with no underlying daos given to the base constructor.
    /// </summary>
    public ChainedBlastRunTrackDao() { }
    /// <summary>
    /// The daos are handed to the base class in the order given.
    /// </summary>
    public ChainedBlastRunTrackDao(params IBlastRunTrackDaoInternal[] daos) : base(daos) { }

    public BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId, BlastHitDetails.Items requiredItems = BlastHitDetails.Items.All, BlastHitDetails.Items optionalItems = BlastHitDetails.Items.All)
    {
      return Execute(d => d.GetBlastHitDetails(blastRunId, mapSetId, alignedSequenceId, requiredItems, optionalItems));
    }

    public string GetAlignedSequenceText(BlastRun blastRun, string alignedSequenceAccession)
    {
      return Execute(d => d.GetAlignedSequenceText(blastRun, alignedSequenceAccession));
    }

    public string GetHspAlignment(NumId blastHspId)
    {
      return Execute(d => d.GetHspAlignment(blastHspId));
    }

    public byte[] GetCompressedHspAlignment(NumId blastHspId)
    {
      return Execute(d => d.GetCompressedHspAlignment(blastHspId));
    }

    public string GetAlignedSequenceText(string urlFormat, string viewName, string seqAccession)
    {
      return Execute(d => d.GetAlignedSequenceText(urlFormat, viewName, seqAccession));
    }
  }
}
