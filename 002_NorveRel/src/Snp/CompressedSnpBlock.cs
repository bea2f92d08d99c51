/*
 * Value type holding one compressed SNP tile: the high-resolution bytes, optional sampled bytes,
 * the tile start and the number of SNPs it holds.
 */
using JetBrains.Annotations;

namespace NorveRel.Snp
{
    public struct CompressedSnpBlock
    {
        public readonly byte[] HighResBlock;

        [CanBeNull]
        public readonly byte[] SampledBlock;

        public readonly int TileStart;

        public readonly int SnpCount;

        public CompressedSnpBlock(byte[] highResBlock, byte[] sampledBlock, int tileStart, int snpCount)
        {
            HighResBlock = highResBlock;
            SampledBlock = sampledBlock;
            TileStart = tileStart;
            SnpCount = snpCount;
        }
    }
}
