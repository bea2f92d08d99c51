/*
 * Parses a small VCF file and checks the lines, samples, SNPs and warnings the parser reports to a
 * handler. CollectingHandler records every header, line and error, and Parse runs a configured
 * VcfFormatParser over the test file into a new handler each time. Other tests drive the parser
 * with VcfTestEventHandler or with inline text. The last test checks the tile appenders, which
 * keep rows added after their bytes were read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveRel.VCF;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Reading a VCF file into its lines and per-sample SNPs, as CompressedVcf and the VCF check
    /// drive VcfFormatParser.
    /// </summary>
    public class VcfParsingTests
    {
        /// <summary>
        /// The path is relative to the test run's working directory, so the data file must be found
        /// under Data/NorveRel there.
        /// </summary>
        private static readonly string VcfPath = Path.Combine("Data", "NorveRel", "small.vcf");

        /// <summary>
        /// Records every callback and answers true to each. Parse makes a new one per run, so
        /// nothing carries over between tests.
        /// </summary>
        private class CollectingHandler : IVcfHandler
        {
            public VcfHeader Header;
            public readonly List<VcfLine> Lines = new List<VcfLine>();
            public readonly List<VcfParsingErrorInfo> Errors = new List<VcfParsingErrorInfo>();
            public bool HandleHeader(VcfHeader header) { Header = header; return true; }
            public bool HandleLine(VcfLine vcfLine, long lineNo) { Lines.Add(vcfLine); return true; }
            public bool HandleError(VcfParsingErrorInfo error) { Errors.Add(error); return true; }
            public void Dispose() { }
        }

        private static CollectingHandler Parse(VcfFormatParser parser)
        {
            var handler = new CollectingHandler();
            using (var stream = File.OpenRead(VcfPath))
                parser.Parse(stream, handler);
            return handler;
        }

        [Fact]
        public void GenotypesBecomeRefHetAndHomozygousSnps_PositionsZeroBased()
        {
            // Lenient is required here: the file holds an allele beyond its alts, which a strict
            // parser throws on.
            var handler = Parse(new VcfFormatParser { Lenient = true });

            Assert.Equal(new[] { "s1", "s2", "s3" }, handler.Header.Samples.Select(s => s.Id).ToArray());
            Assert.Equal(new[] { "chr1" }, handler.Header.Contigs.ToArray());
            var line = handler.Lines[0];
            Assert.Equal("chr1", line.ContigName.ToString());
            // The file's POS of 10 is read as the 0-based position 9.
            Assert.Equal(9, line.Pos);
            Assert.Equal("rs1", line.SnpId.ToString());

            var refSnp = line.SnpArray[0];
            Assert.True(refSnp.IsRef);
            Assert.Equal("A", refSnp.Var1.ToString());
            // A homozygous call keeps its one allele in Var1 and leaves Var2 null.
            Assert.Null(refSnp.Var2);
            Assert.Equal(5, refSnp.Coverage);

            var het = line.SnpArray[1];
            Assert.False(het.IsRef);
            Assert.Equal("A", het.Var1.ToString());
            Assert.Equal("G", het.Var2.ToString());
            Assert.Equal(7, het.Coverage);

            var homAlt = line.SnpArray[2];
            Assert.False(homAlt.IsRef);
            Assert.Equal("G", homAlt.Var1.ToString());
            Assert.Null(homAlt.Var2);

            // Without ParseIndels an indel keeps its line but drops the alleles and coverage.
            var indel = handler.Lines[1].SnpArray[2];
            Assert.Equal(14, handler.Lines[1].Pos);
            Assert.Null(indel.Var1);
            Assert.Equal(VcfRawSnp.UNKNOWN_COVERAGE, indel.Coverage);
        }

        [Fact]
        public void AlleleBeyondTheAlts_IsReportedWhenLenient_AndThrowsOtherwise()
        {
            var handler = Parse(new VcfFormatParser { Lenient = true });

            var error = Assert.Single(handler.Errors);
            Assert.Equal(VcfWarningCode.InconsistentAlts, error.WarningCode);
            Assert.Equal(5, error.LineNo);
            Assert.Equal(3, handler.Lines.Count);

            Assert.Throws<VcfParseException>(() => Parse(new VcfFormatParser()));
        }

        [Fact]
        public void OnlyTheNamedSamplesAreKept()
        {
            // Filtering narrows both the header and each line's SnpArray to s3 alone. Its G is the
            // homozygous alt seen in the first test.
            var handler = Parse(new VcfFormatParser { SampleNames = new List<string> { "s3" }, Lenient = true });

            Assert.Equal("s3", Assert.Single(handler.Header.Samples).Id);
            Assert.Equal("G", Assert.Single(handler.Lines[0].SnpArray).Var1.ToString());
        }

        [Fact]
        public void CheckingAFile_FlagsPositionsOutOfOrder()
        {
            var check = new VcfTestEventHandler();
            using (var stream = File.OpenRead(VcfPath))
                new VcfFormatParser { Lenient = true }.Parse(stream, check);

            // The check counts three lines, leaving out the bad one, and sees 14 after 19 go
            // backwards. With a single contig, contig order holds.
            Assert.Equal(3, check.VcfTestResult.TotalSnpLineCount);
            Assert.False(check.VcfTestResult.AllSnpInOrder);
            Assert.True(check.VcfTestResult.AllContigsInOrder);
        }

        [Fact]
        public void ASampleFilterMatchingNoSample_StillReadsTheLines()
        {
            // With no sample kept no genotype is read, so the out-of-range allele raises nothing
            // and all four lines come back in file order.
            var handler = Parse(new VcfFormatParser { SampleNames = new List<string> { "s9" }, Lenient = true });

            Assert.Empty(handler.Header.Samples);
            Assert.Equal(new[] { 9, 19, 14, 11 }, handler.Lines.Select(l => l.Pos).ToArray());
        }

        [Fact]
        public void AMissingDepth_IsUnknownCoverage()
        {
            // The genotype is present but DP is '.', so only the depth is missing.
            var text = "##fileformat=VCFv4.1\n#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\tFORMAT\ts1\n" +
                       "chr1\t10\t.\tA\tG\t.\t.\t.\tGT:DP\t0/1:.\n";
            var handler = new CollectingHandler();
            using (var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text)))
                new VcfFormatParser { Lenient = true }.Parse(stream, handler);

            Assert.Equal(VcfRawSnp.UNKNOWN_COVERAGE, Assert.Single(handler.Lines).SnpArray[0].Coverage);
        }

        [Fact]
        public void RowsAddedAfterATileIsRead_AreKept()
        {
            // Each appender is read out with GetBytes between two adds, and the row added
            // afterwards must still appear in GetItems.
            var coverage = new CoverageTileAppender();
            coverage.Clear(0);
            coverage.Add(new CoverageRow(10, 5));
            coverage.GetBytes();
            coverage.Add(new CoverageRow(20, 6));
            Assert.Equal(new[] { 10, 20 }, coverage.GetItems().Select(r => r.Pos).ToArray());

            var snps = new SnpTileAppender();
            snps.Clear(0);
            snps.Add(new SnpModelSlim(10, 1));
            snps.GetBytes();
            snps.Add(new SnpModelSlim(20, 2));
            Assert.Equal(new[] { 10, 20 }, snps.GetItems().Select(r => r.Pos).ToArray());
        }
    }
}
