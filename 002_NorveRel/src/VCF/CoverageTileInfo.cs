/*
 * Carries one sample's compressed coverage tile for a contig and tile start, with its row count,
 * coverage sum and maximum, and estimates its memory size.
 */
using Qualara.Common;
using Qualara.Common.ByteString;

namespace NorveRel.VCF
{
    public struct CoverageTileInfo :
        ITileInfo,
        ISizeAware
    {
        public readonly ByteString ContigName;
        public readonly int TileStart;
        public readonly int SampleOrderNo;
        public readonly byte[] CompressedCoverage;
        public readonly int Count;
        public readonly int Sum;
        public readonly byte Max;

        public CoverageTileInfo(
            ByteString contigName,
            int tileStart,
            int sampleOrderNo,
            byte[] compressedCoverage,
            int count,
            int sum,
            byte max
        )
        {
            ContigName = contigName;
            TileStart = tileStart;
            SampleOrderNo = sampleOrderNo;
            CompressedCoverage = compressedCoverage;
            Count = count;
            Sum = sum;
            Max = max;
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
                // Sums fixed-width fields plus the contig name (with a four-byte length) and
                // payload lengths, counting null as zero; a four-byte name and 100-byte payload
                // give 8 + 8 + 4 + 4 + 8 + 100 + 4 + 4 + 1 = 141.
                return
                    sizeof(int) * 2 + // hash and tile start
                    (ContigName == null ? 0 : sizeof(int) + ContigName.Length) +
                    sizeof(int) + // order number sizeof(int)
                    sizeof(int) +
                    sizeof(long) +
                    (CompressedCoverage?.Length ?? 0) + // compressed coverage
                    sizeof(int) + // count
                    sizeof(int) + // sum
                    sizeof(byte); // max
            }
        }
    }
}
