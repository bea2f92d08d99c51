using NorveRel.Snp;

namespace NorveRel.Ngs
{
    /// <summary>
    /// The arguments of a queued VCF indexing task: the file's record and the parser that reads it.
    /// </summary>
    public class VcfMetaRecordParser
    {
        public readonly VcfMetaRecord VcfMetaRecord;
        public readonly VcfParser Parser;

        public VcfMetaRecordParser(VcfMetaRecord vcfMetaRecord, VcfParser parser)
        {
            VcfMetaRecord = vcfMetaRecord;
            Parser = parser;
        }
    }
}
