/*
 * Exposes a BLAST hit's subject and map names together with its map set, genome DNA and annotation
 * ids.
 */
using Qualara.Db;

namespace NorveRel.CommonModels {
    public interface IBlastResult {
        string MapName { get; }
        string SubjectName { get; }
        NumId GenomeDnaId { get; }
        NumId AnnotId { get; }
        NumId MapSetId { get; }
        string MapSetName { get; }
    }
}
