/*
 * Metadata for one stored sequence: ids, length, accession, description, source, version and its
 * storage configuration. Copy gives an independent copy whose storage configuration is duplicated
 * too.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class SequenceMetadata
    {
        public NumId? GenomeDnaId { get; set; }
        public NumId OrganismId { get; set; }
        public int SequenceLength { get; set; }
        public string AccessionNo { get; set; }
        public NumId? ChromosomeId { get; set; }
        public string Description { get; set; }
        public NumId RunId { get; set; }
        public string SourceId { get; set; }
        public int? VersionNo { get; set; }
        public SequenceStorageConfig StorageConfig { get; set; }

        public SequenceMetadata Copy()
        {
            // MemberwiseClone copies ids, numbers and string references. StorageConfig is copied
            // next so the two objects do not share it, and a null one stays null.
            var res = (SequenceMetadata) MemberwiseClone();
            res.StorageConfig = StorageConfig?.Copy();
            return res;
        }
    }
}
