using System.Collections.Generic;
using System.Linq;
using NorveRel.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Xunit;
using BlastTypes = Qualara.Blast.Blast.BlastTypes;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// A BLAST server's response, read as the program reads it: one result per query, each with
    /// the database its report names once; and results against genome DNA placed on the genome
    /// through the subject's "id (start,end)" header.
    /// </summary>
    public class WebBlastResponseTests
    {
        const string Response =
            "BLASTN 2.2.23+\n\n\nDatabase: test_genome\n           2 sequences; 3,000 total letters\n\n\n" +
            "Query= q1 first\n\nLength=20\n\n>chr1\nLength=2000\n\n" +
            " Score = 40.1 bits (20),  Expect = 1e-05\n Identities = 20/20 (100%), Gaps = 0/20 (0%)\n Strand=Plus/Plus\n\n" +
            "Query  1     ACGTACGTACGTACGTACGT  20\n             ||||||||||||||||||||\nSbjct  1001  ACGTACGTACGTACGTACGT  1020\n\n\n" +
            "Query= q2 second\n\nLength=12\n\n>42 (101,250)\nLength=150\n\n" +
            " Score = 24.3 bits (12),  Expect = 0.002\n Identities = 12/12 (100%), Gaps = 0/12 (0%)\n Strand=Plus/Minus\n\n" +
            "Query  1   GGGGCCCCAAAA  12\n            ||||||||||||\nSbjct  40  GGGGCCCCAAAA  29\n\n\n" +
            "  Database: test_genome\n    Posted date:  Jan 1, 2020\n";

        [Fact]
        public void EachQueryIsOneResultWithTheReportsDatabase()
        {
            var blasts = BlastUtils.ParseBlastResponseString(Response);

            Assert.Equal(new[] { "q1 first", "q2 second" }, blasts.Select(b => b.QueryName));
            Assert.All(blasts, b => Assert.Equal("test_genome", b.Database));
            Assert.All(blasts, b => Assert.Equal(BlastTypes.BLASTN, b.BlastType));
            Assert.Equal("chr1", Assert.Single(blasts[0].HspSetList).Name);
            Assert.Equal("42 (101,250)", Assert.Single(blasts[1].HspSetList).Name);
        }

        [Fact]
        public void HitsOnGenomeDnaAreShiftedByTheSubjectsStart()
        {
            var results = BlastUtils.ToBlastResults(BlastUtils.ParseBlastResponseString(Response), true, true);

            var minus = results.Single(r => r.QueryName == "q2 second");
            Assert.Equal(new NumId(42L), minus.GenomeDnaId);
            // Subject 40..29 is 39..28 zero-based, and the subject starts at 101 (100 zero-based).
            Assert.Equal(139, minus.SubjectStart);
            Assert.Equal(128, minus.SubjectEnd);
            Assert.Equal("-", minus.Strand);
            Assert.Equal("+", results.Single(r => r.QueryName == "q1 first").Strand);
        }

        [Fact]
        public void TextWithoutProgramLineGivesNothingAndAnUnreadableProgramFails()
        {
            Assert.Empty(BlastUtils.ParseBlastResponseString("chr1\t100\t200\n"));
            Assert.Throws<QualaraBlastException>(() =>
                BlastUtils.ParseBlastResponseString(Response.Replace("BLASTN 2.2.23+", "TBLASTX 2.2.23+")));
        }

        [Fact]
        public void RealTimeSearchIsPartitionedIntoHitsOnTheGenome()
        {
            var data = BlastUtils.PartitionRealTimeBlast(BlastUtils.ParseBlastResponseString(Response),
                    new Dictionary<string, string> { { "q2", "GGGGCCCCAAAA" } }, out var annotIds, out var dnaIds);

            Assert.Empty(annotIds);
            Assert.Contains(new NumId(42L), dnaIds);
            var hit = data.AllHits.Single(h => h.Seq.Name == "q2 second");
            // The query text is found under the name that shares the longest start.
            Assert.Equal("GGGGCCCCAAAA", data.AlignedSeqs[hit.Seq.Id].SeqText);
            var hsp = Assert.Single(hit.Hit.Hsps);
            Assert.Equal(new Interval(139, 128), hsp.GenomeSpan);
            Assert.Equal(2, data.AllResults.Count);
        }

        /// <summary>A BLASTP report of AtCO2 (12 residues) against subject 4 with one HSP of the given alignment rows, partitioned.</summary>
        private static RealTimeBlastData AtCO2sBlastpHit(string alignment)
        {
            string report = "BLASTP 2.12.0+\n\n\nDatabase: AT_GENES\n           2 sequences; 84 total letters\n\n\n" +
                "Query= AtCO2\n\nLength=12\n\n>4\nLength=48\n\n" +
                " Score = 25.0 bits (53),  Expect = 1e-05, Method: Compositional matrix adjust.\n" +
                " Identities = 12/12 (100%), Positives = 12/12 (100%), Gaps = 0/12 (0%)\n\n" +
                alignment + "\n\n";
            return BlastUtils.PartitionRealTimeBlast(BlastUtils.ParseBlastResponseString(report), null, out _, out _);
        }

        /// <summary>A BLASTP report has no frame line: its HSPs show no frame, as BLAST shows none.</summary>
        [Fact]
        public void AProteinSearchsHspsHaveNoFrame()
        {
            var data = AtCO2sBlastpHit("Query  1  DLCTRGGEDLEK  12\n           DLCTRGGEDLEK\nSbjct  1  DLCTRGGEDLEK  12\n");
            Assert.Null(Assert.Single(data.AllResults).Frame);
        }

        /// <summary>A BLASTP hit's alignment, as its results show it, numbers the subject's residues one by one.</summary>
        [Fact]
        public void AProteinSearchsAlignmentNumbersTheSubjectsResidues()
        {
            var data = AtCO2sBlastpHit("Query  1   DLCTRGGEDLEK  12\n            DLCTRGGEDLEK\nSbjct  21  DLCTRGGEDLEK  32\n");
            var alignment = ((global::NorveRel.Plate.BlastHsp)Assert.Single(data.AllResults).HspBase).Alignment;
            Assert.Contains("DLCTRGGEDLEK  32", alignment);
        }
    }
}
