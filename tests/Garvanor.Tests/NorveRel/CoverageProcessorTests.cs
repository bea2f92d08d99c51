/*
 * Runs the abstract coverage processor over a few coverage rows, using a subclass that keeps each
 * bin it would save. Each stored bin is then decoded the way SnpDao reads it, to check the bin
 * starts, the positions each bin holds, and each bin's sum and max.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Snp;
using Qualara.Common;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Coverage rows encoded into 64000-bp bins by the coverage processor, each saved bin decoded
    /// back as SnpDao reads coverage_bin.
    /// </summary>
    public class CoverageProcessorTests
    {
        /// <summary>
        /// Overriding SaveBinBytes lets the test capture each bin in the order Encode saves it,
        /// with no database behind it. The pair id is the invalid id.
        /// </summary>
        private class SavedBinsProcessor : AbstractCoverageProcessor
        {
            public readonly List<CompressedCoverageBlock> Bins = new List<CompressedCoverageBlock>();

            public SavedBinsProcessor(IList<CoverageRow> rows) : base(new CoverageBlock(rows), NumId.INVALID_ID) { }

            protected override void SaveBinBytes(NumId pairId, int binStart, int sum, int max, byte[] outBytes)
            {
                Bins.Add(new CompressedCoverageBlock(binStart, pairId.Value, sum, max, outBytes));
            }
        }

        private static string Decode(CompressedCoverageBlock bin)
        {
            var dic = new SortedDictionary<int, byte>();
            // The bytes are decompressed first, then decoded into a map sorted by position, so the
            // joined string lists positions in order.
            SnpDao.DecodeCoverageBin(QualaraUtil.Decompress(bin.Bytes), dic, bin.BinStart, null);
            return string.Join(" ", dic.Select(kv => kv.Key + ":" + kv.Value));
        }

        [Fact]
        public void ARowPastABinBoundaryIsStoredAndCountedInTheNextBinOnly()
        {
            // Two rows sit just before 64000 and two just after, so with 64000-bp bins they fall
            // into the bins starting at 0 and 64000. The sums are 4+5=9 and 9+3=12; the maxima are
            // 5 and 9.
            var rows = new[] { new[] { 63990, 4 }, new[] { 63991, 5 }, new[] { 64010, 9 }, new[] { 64011, 3 } }
                .Select(r => new CoverageRow { Pos = r[0], CovLog = (byte)r[1] }).ToList();
            var processor = new SavedBinsProcessor(rows);

            processor.Encode();

            Assert.Equal(new[] { 0, 64000 }, processor.Bins.Select(b => b.BinStart));
            Assert.Equal(new[] { "63990:4 63991:5", "64010:9 64011:3" }, processor.Bins.Select(Decode));
            Assert.Equal(new[] { 9, 12 }, processor.Bins.Select(b => b.Sum));
            Assert.Equal(new[] { 5, 9 }, processor.Bins.Select(b => b.Max));
        }
    }
}
