/*
 * Declares read access to BLAST run track data. It covers hit details for an aligned sequence
 * within a run and map set, the aligned sequence text, and HSP alignments as text or compressed
 * bytes. The internal interface adds a sequence text lookup driven by a URL format and a view
 * name.
 */
namespace NorveRel.Blast {
    using Qualara.Db;
    using NorveRel.Plate;
    using JetBrains.Annotations;

    public interface IBlastRunTrackDao : IDao {
        BlastHitDetails GetBlastHitDetails(NumId blastRunId, NumId mapSetId, NumId alignedSequenceId, BlastHitDetails.Items requiredItems = BlastHitDetails.Items.All, BlastHitDetails.Items optionalItems = BlastHitDetails.Items.All);
        
        string GetAlignedSequenceText([NotNull]BlastRun blastRun, [NotNull]string alignedSequenceAccession);
        string GetHspAlignment(NumId blastHspId);
        byte[] GetCompressedHspAlignment(NumId blastHspId);
    }
    
    public interface IBlastRunTrackDaoInternal : IBlastRunTrackDao, IDao {
        string GetAlignedSequenceText(string urlFormat, string viewName, string seqAccession);
    }
}
