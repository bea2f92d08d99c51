/*
 * Carries one sample's SNP tile for a contig and tile start: the compressed SNP block, a sampled
 * SNP block and the SNP count, plus a memory size estimate.
 */
using Qualara.Common;
using Qualara.Common.ByteString;

namespace NorveRel.VCF
{
    public struct SnpTileInfo :
        ITileInfo,
        ISizeAware
    {
        public readonly ByteString ContigName;
        public readonly int TileStart;
        public readonly int SampleOrderNo;
        public readonly byte[] CompressedSnpBlock;
        public readonly byte[] SampledSnpBlock;
        public readonly int SnpCount;

        public SnpTileInfo(
            ByteString contigName,
            int tileStart,
            int sampleOrderNo,
            byte[] compressedSnpBlock,
            byte[] sampledSnpBlock,
            int snpCount
        )
        {
            ContigName = contigName;
            TileStart = tileStart;
            SampleOrderNo = sampleOrderNo;
            CompressedSnpBlock = compressedSnpBlock;
            SampledSnpBlock = sampledSnpBlock;
            SnpCount = snpCount;
        }

        public ByteString GetContigName()
        {
            return ContigName;
        }

        public int GetTileStart()
        {
            return TileStart;
        }

        public int GetSampleOrderNo()
        {
            return SampleOrderNo;
        }

        public int EstimatedSizeBytes
        {
            get
            {
                // Adds fixed-width fields, the contig name with a four-byte length and both blocks
                // with an eight-byte field each, counting null blocks as zero; a four-byte name
                // with 200 and 50 byte blocks gives 8 + 8 + 4 + 4 + 8 + 200 + 8 + 50 + 4 = 294.
                return
                    sizeof(int) * 2 + // hash and tile start
                    (ContigName == null ? 0 : sizeof(int) + ContigName.Length) +
                    sizeof(int) + // order number sizeof(int)
                    sizeof(int) + // snp count
                    sizeof(long) +
                    (CompressedSnpBlock?.Length ?? 0) + // compressed snps
                    sizeof(long) +
                    (SampledSnpBlock?.Length ?? 0) + // sampled snps
                    sizeof(int); // the order no at the end of record
            }
        }
    }
}
