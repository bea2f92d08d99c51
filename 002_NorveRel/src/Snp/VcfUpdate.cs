/*
 * Bundles a record snapshot with its contigs, genotype lines and warnings, as built by
 * VcfMetadataCache.GetUpdatedRecords, and exposes it as an IExternalFileRecord. Id, path, name,
 * size, timestamp, message and map set are all read through from the wrapped VcfMetaRecord.
 */
using Qualara.Common;
namespace NorveRel.Snp
{
    using System.Collections.Generic;
    using Qualara.Collections.Generic;
    using Qualara.Db;
    using Qualara.IO;
    using NorveRel.Files;
    using NorveRel.Ngs;

    public class VcfUpdate : IExternalFileRecord, System.ICloneable
    {
        public VcfMetaRecord VcfMetaRecord { get; set; }
        public IList<VcfContig> Contigs { get; set; }
        public IList<GenotypeLine> Genotypes { get; set; }
        public IList<FileParseMessage> Warnings { get; set; }

        public VcfUpdate(VcfMetaRecord vcfMetaRecord, IList<VcfContig> contigs, IList<GenotypeLine> genotypes, 
            IList<FileParseMessage> warnings)
        {
            VcfMetaRecord = vcfMetaRecord;
            Contigs = contigs;
            Genotypes = genotypes;
            Warnings = warnings;
        }

        public NumId Id => new NumId(VcfMetaRecord.VcfId);

        public string FilePath => VcfMetaRecord.FileKey;
        public string FileName => VcfMetaRecord.File;
        public long FileLength => VcfMetaRecord.FileLength;
        public System.DateTime TimeStamp => VcfMetaRecord.TimeStamp;

        public string Message => VcfMetaRecord.Message;

        /// <summary>
        /// The setter discards its value; the map set can only change through the wrapped
        /// VcfMetaRecord.
        /// </summary>
        public NumId MapSetId { get => new NumId(VcfMetaRecord.MapSetId); set { } }

        public string MapSetName { get => VcfMetaRecord.MapSetName; set { } }

        /// <summary>
        /// Shallow copy that shares the record and the lists with the original.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
