/*
 * Parses a BLASTN report file through NcbiBlastN, chains one of its hit sets through ChainManager,
 * rejects a report whose Query row has no Sbjct row, and reads and re-renders a stored transcript
 * alignment through OcdnaAlignment. The first two tests parse the same file and check different
 * layers of the parsed result.
 */
using System.IO;
using System.Linq;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Reading a pairwise BLASTN report: the query, each subject hit and its HSPs, with their
    /// scores, spans (zero-based, in their direction) and alignment rows joined across lines.
    /// </summary>
    public class BlastReportTests
    {
        /// <summary>
        /// The path is joined to the test output directory at each use, so the tests do not depend
        /// on the process's working directory.
        /// </summary>
        const string Report = "Data/Qualara/blastn_small.txt";

        [Fact]
        public void ReportGivesQuerySubjectsAndTheirHsps()
        {
            // Parse returns true when it has read a report. The file is disposed before any
            // assertion, so everything below checks only the state that Parse left in the object.
            var blast = new NcbiBlastN();
            using (var inf = new QualaraInFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Report)))
                Assert.True(blast.Parse(inf));

            Assert.Equal("q1 test query", blast.QueryName);
            Assert.Equal(80, blast.QuerySize);
            // The report holds two subject hits: the first on the plus strand and the second on
            // the minus strand.
            Assert.Equal(2, blast.HspSetList.Count);

            var chr1 = blast.HspSetList[0];
            Assert.Equal("chr1 first chromosome", chr1.Name);
            Assert.Equal(2000, chr1.SubjLength);
            var hsp = Assert.Single(chr1.HspList);
            Assert.Equal(124, hsp.Score);
            Assert.Equal(3e-30, hsp.Evalue);
            Assert.Equal(99, hsp.IdentityPct);
            Assert.Equal(70, hsp.ConsensusLength);
            // Two rows of 60 and 10 columns make one alignment.
            Assert.Equal(70, hsp.QAlign.Length);
            Assert.Equal(70, hsp.SAlign.Length);
            // Column 9 is a blank in the middle row, which marks a column where the rows differ:
            // the subject has G there. The expected 69/70 below means that this is the only column
            // of the 70 that counts against identity.
            Assert.Equal(' ', hsp.Alignment[9]);
            Assert.Equal('G', hsp.SAlign[9]);
            Assert.Equal(69 / 70.0, hsp.WildIdentity(), 6);
            // The spans are zero-based, so the subject's 1000..1069 stands for the report's
            // 1001..1070.
            Assert.Equal(0, hsp.Query.Start);
            Assert.Equal(69, hsp.Query.End);
            Assert.Equal(1000, hsp.Subj.Start);
            Assert.Equal(1069, hsp.Subj.End);

            var minus = Assert.Single(blast.HspSetList[1].HspList);
            Assert.Equal(56.5, minus.Score);
            // On the minus strand the subject span runs in its own direction, with start 529 above
            // end 500. ToString turns these back into the report's one-based 530 and 501.
            Assert.Equal(ORI.DIR, minus.QStrand);
            Assert.Equal(ORI.OPP, minus.SStrand);
            Assert.Equal(529, minus.Subj.Start);
            Assert.Equal(500, minus.Subj.End);
            // Rendered again, the rows carry the report's one-based positions.
            Assert.Matches(@"Sbjct\s+530\s+" + minus.SAlign + @"\s+501", minus.ToString());
        }

        /// <summary>HSPs chained as a search's own query onto a subject: the chain carries their score.</summary>
        [Fact]
        public void AChainOfTheReportsHspCarriesItsScore()
        {
            var blast = new NcbiBlastN();
            using (var inf = new QualaraInFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Report)))
                Assert.True(blast.Parse(inf));
            var chains = new ChainManager<BlastHsp>();
            // The chain is built from the first hit set only, whose single HSP scored 124. That is
            // why the chain's score is expected to be exactly that HSP's score.
            chains.AddChains(new BlastExonHspSet(blast.HspSetList[0], CdnaIs.DnaMultiplesOfThree), 0, 1, 0);

            Assert.Equal(124, Assert.Single(chains.AllChains).Score);
        }

        [Fact]
        public void QueryRowWithoutItsSubjectRowIsRejected()
        {
            // The HSP has a Query row and a middle row but no Sbjct row. Parse throws
            // QualaraBlastException rather than returning false.
            const string text =
                "Database: db\n\nQuery= q\n\nLength=4\n\n> s\nLength=10\n\n" +
                " Score = 8.0 bits (4),  Expect = 1.0\n Identities = 4/4 (100%), Gaps = 0/4 (0%)\n Strand=Plus/Plus\n\n" +
                "Query  1  ACGT  4\n           ||||\n\n";
            var blast = new NcbiBlastN();
            Assert.Throws<QualaraBlastException>(() => blast.Parse(new QualaraInFile(new StringReader(text))));
        }

        [Fact]
        public void StoredTranscriptAlignmentIsReadAndWrappedAgain()
        {
            // Two 6-column blocks are joined into 12-column rows. Column 4 (T against A) and
            // column 9 (A against a gap) differ, which gives 10/12. The top span 101..112 becomes
            // zero-based 100..111, and the bottom span 1..11 ends at 10.
            const string text =
                "top_id: chr1 len: 12\nbot_id:   77 len: 11\nidentity: 0.92\n\n" +
                "Query: 101 ACGTAC 106\n           ||| ||\nSbjct:   1 ACGAAC 6\n\n" +
                "Query: 107 GTACGT 112\n           || |||\nSbjct:   7 GT-CGT 11\n";
            var alignment = new OcdnaAlignment();
            alignment.Parse(new QualaraInFile(new StringReader(text)));

            Assert.Equal("chr1", alignment.TopName);
            Assert.Equal(new global::Qualara.Db.NumId(77L), alignment.TranscriptId);
            Assert.Equal(0.92, alignment.RawIdentity);
            Assert.Equal("ACGTACGTACGT", alignment.TopAlign);
            Assert.Equal("ACGAACGT-CGT", alignment.BottomAlign);
            Assert.Equal(10 / 12.0, alignment.ComputedIdentity, 6);
            Assert.Equal(100, alignment.TopSpan.Start);
            Assert.Equal(10, alignment.BottomSpan.End);
            // At 4 columns a row the gap leaves the transcript's third row a base short.
            var rows = alignment.Render(4).Split('\n').Where(l => l.StartsWith("Sbjct:")).ToList();
            // Split('\n') can leave a trailing '\r', so it is trimmed before comparing. Of the 12
            // columns, rows 1–4 and 5–8 hold four bases each, and the gap in the last row uses no
            // base, so that row ends at 11.
            Assert.Equal(new[] { "Sbjct:   1 ACGA 4", "Sbjct:   5 ACGT 8", "Sbjct:   9 -CGT 11" }, rows.Select(r => r.TrimEnd('\r')));
        }
    }
}
