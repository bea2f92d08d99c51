/*
 * Reads GFF3, FASTA and GenBank text the way the import does. A parser is bound to the text and to
 * a GenomeAnnot, then annot.ReadNextRecord(parser) is called repeatedly. Each true result leaves
 * the next sequence's record in the GenomeAnnot, and false means the input is used up. Further
 * tests check a single GFF line's columns, attributes and equality, GdnaDao.Cut's splitting of
 * sequences at runs of N, and Dna.FindMotifs' handling of n in a motif.
 */
using System.IO;
using System.Linq;
using EvvoLia.Features;
using Qualara.Common.ByteString;
using Qualara.GenBank;
using Qualara.IO;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Reading genome files the way the import does it: a parser per format, a GenomeAnnot as the
    /// handler that collects each record.
    /// </summary>
    public class GenomeFileTests
    {
        /// <summary>
        /// Wrapping a string in a StringReader lets each test feed inline text instead of a file.
        /// </summary>
        static QualaraInFile Text(string text) => new QualaraInFile(new StringReader(text));

        [Fact]
        public void Gff3MrnaBecomesAGeneWithItsExonsOnItsSequence()
        {
            // The rows are grouped into records by their first column, so the chr1 rows form one
            // record and the chr2 rows another. The two CDS rows share ID c1 but give two separate
            // coding exons.
            const string gff =
                "##gff-version 3\n" +
                "chr1\tsrc\tgene\t100\t400\t.\t+\t.\tID=g1;Name=ABC1\n" +
                "chr1\tsrc\tmRNA\t100\t400\t.\t+\t.\tID=m1;Parent=g1\n" +
                "chr1\tsrc\texon\t100\t200\t.\t+\t.\tID=e1;Parent=m1\n" +
                "chr1\tsrc\texon\t300\t400\t.\t+\t.\tID=e2;Parent=m1\n" +
                "chr1\tsrc\tCDS\t150\t200\t.\t+\t0\tID=c1;Parent=m1\n" +
                "chr1\tsrc\tCDS\t300\t350\t.\t+\t1\tID=c1;Parent=m1\n" +
                "chr2\tsrc\tmRNA\t10\t20\t.\t-\t.\tID=m2\n" +
                "chr2\tsrc\texon\t10\t20\t.\t-\t.\tParent=m2\n";
            var annot = new GenomeAnnot();
            var parser = new GffParser(Text(gff), annot, GffParser.Strategy.Gff3);

            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("chr1", annot.Accession);
            // Each mRNA gives a transcript model from its exons and a coding model from its CDS
            // rows, both 0-based.
            var models = annot.GeneList.ToDictionary(g => g.GeneCoords.Method, g => g.GeneCoords);
            Assert.Equal(2, models.Count);
            Assert.Equal(new[] { "99-199", "299-399" }, models[GenomeAnnot.GENE_MRNA].Exons.Select(e => e.Start + "-" + e.End));
            Assert.Equal(new[] { "149-199", "299-349" }, models[GenomeAnnot.GENE_CDS].Exons.Select(e => e.Start + "-" + e.End));
            Assert.True(models[GenomeAnnot.GENE_MRNA].Span.IsDir);

            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("chr2", annot.Accession);
            // The chr2 mRNA is on the '-' strand, so its span is not in the direct orientation.
            // This mRNA has no gene parent and still yields a model.
            Assert.False(Assert.Single(annot.GeneList).GeneCoords.Span.IsDir);
            // The false return after the last record is the only signal that the input is
            // exhausted.
            Assert.False(annot.ReadNextRecord(parser));
        }

        [Fact]
        public void GffBlankLinesAreSkippedNotTakenForTheEndOfTheFile()
        {
            const string gff =
                "##gff-version 3\n" +
                "\n" +
                "chr1\tsrc\tmRNA\t100\t400\t.\t+\t.\tID=m1\n" +
                "chr1\tsrc\texon\t100\t400\t.\t+\t.\tParent=m1\n" +
                "\n" +
                "chr2\tsrc\tmRNA\t10\t20\t.\t-\t.\tID=m2\n" +
                "chr2\tsrc\texon\t10\t20\t.\t-\t.\tParent=m2\n";
            // Both ParseOrderedGene settings must treat a blank line as skippable and still reach
            // chr2.
            foreach (var ordered in new[] { true, false })
            {
                var annot = new GenomeAnnot();
                var parser = new GffParser(Text(gff), annot, GffParser.Strategy.Gff3) { ParseOrderedGene = ordered };

                Assert.True(annot.ReadNextRecord(parser));
                Assert.Equal("chr1", annot.Accession);
                Assert.True(annot.ReadNextRecord(parser));
                Assert.Equal("chr2", annot.Accession);
                Assert.False(annot.ReadNextRecord(parser));
            }
        }

        [Fact]
        public void GffLineKeepsItsColumnsAndSplitsAndDecodesItsAttributes()
        {
            // '.' in the score column gives a null Score, '-' gives Negative, and phase 2 gives
            // Offset2. %3B decodes to ';' inside ID, so the value stays "x;y" and is not split.
            // Parent splits on the comma, and Note loses its quotes. A line with only four columns
            // throws FormatException.
            var item = GffItem.CreateGffFromLine(new ByteString("chr7\tsrc\texon\t5\t9\t.\t-\t2\tID=x%3By;Parent=a,b;Note=\"q\""));

            Assert.Equal("chr7", (string)item.MapName);
            Assert.Equal(5, item.Start);
            Assert.Equal(9, item.End);
            Assert.Null(item.Score);
            Assert.Equal(StrandType.Negative, item.Strand);
            Assert.Equal(FrameMode.Offset2, item.Phase);
            Assert.True(item.IsExon);
            Assert.Equal(new[] { "a", "b" }, item.Parents.Select(p => (string)p));
            Assert.True(item.TryGetAttribute(new PosLenLink("ID"), out var id, true));
            Assert.Equal("x;y", (string)id);
            Assert.True(item.TryGetAttribute(new PosLenLink("Note"), out var note));
            Assert.Equal("q", (string)note);
            Assert.Throws<System.FormatException>(() => GffItem.CreateGffFromLine(new ByteString("chr7\tsrc\texon\t5")));
        }

        [Fact]
        public void GffItemsReadFromTheSameLineAreEqual()
        {
            const string line = "chr7\tsrc\texon\t5\t9\t.\t-\t2\tID=x";
            var item = GffItem.CreateGffFromLine(new ByteString(line));
            var same = GffItem.CreateGffFromLine(new ByteString(line));

            Assert.True(item.Equals(same));
            Assert.Equal(item.GetHashCode(), same.GetHashCode());
            // Changing only the end, from 9 to 10, makes the items unequal.
            Assert.False(item.Equals(GffItem.CreateGffFromLine(new ByteString("chr7\tsrc\texon\t5\t10\t.\t-\t2\tID=x"))));
        }

        [Fact]
        public void FastaRecordsGiveTheirNameAndWholeSequence()
        {
            var annot = new GenomeAnnot();
            // The accession is the whole header after '>', description included. The blank line
            // inside seq1 is skipped, its lines are joined, and letter case is kept, as "GGcc"
            // shows.
            var parser = new FastaParser(Text(">seq1 first\nACGT\n\nGGcc\n>seq2\nTT\n"), annot);

            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("seq1 first", annot.Accession);
            Assert.Equal("ACGTGGcc", annot.DnaSeq.ToString());
            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("seq2", annot.Accession);
            Assert.Equal("TT", annot.DnaSeq.ToString());
            Assert.False(annot.ReadNextRecord(parser));
        }

        [Fact]
        public void GenBankRecordGivesItsHeaderCodingGenesAndSequence()
        {
            // From VERSION AB000001.2 come Version 2 and GI 12345. join(3..8,12..20) gives the
            // zero-based exons 2-7 and 11-19. complement(22..27) gives 26-21, with start above
            // end. ORIGIN's numbers and spaces are dropped, leaving 30 lower-case bases.
            const string gb =
                "LOCUS       AB000001                  30 bp    DNA     linear   PLN 15-JAN-2001\n" +
                "DEFINITION  Test plant gene.\n" +
                "ACCESSION   AB000001\n" +
                "VERSION     AB000001.2  GI:12345\n" +
                "SOURCE      Foo bar\n" +
                "FEATURES             Location/Qualifiers\n" +
                "     source          1..30\n" +
                "                     /organism=\"Foo bar\"\n" +
                "     CDS             join(3..8,12..20)\n" +
                "                     /gene=\"abc\"\n" +
                "     CDS             complement(22..27)\n" +
                "                     /gene=\"def\"\n" +
                "ORIGIN\n" +
                "        1 acgtacgtac gtacgtacgt\n" +
                "       21 acgtacgtac\n" +
                "//\n";
            var annot = new GenomeAnnot();

            // This overload takes the input itself rather than a parser built beforehand.
            Assert.True(annot.ReadNextRecord(Text(gb)));
            Assert.Equal("AB000001", annot.Accession);
            Assert.Equal("Test plant gene.", annot.Definition);
            Assert.Equal(2, annot.Version);
            Assert.Equal(12345, annot.Gi);
            Assert.Equal("Foo bar", annot.Qualifiers["organism"]);
            // Only models whose method is "CDS" are kept, in file order: abc first, then def.
            var cds = annot.GeneList.Where(g => g.GeneCoords.Method == "CDS").ToList();
            Assert.Equal(2, cds.Count);
            var abc = cds[0].GeneCoords;
            Assert.Equal(new[] { "2-7", "11-19" }, abc.Exons.Select(e => e.Start + "-" + e.End));
            Assert.True(abc.Span.IsDir);
            Assert.Equal("abc", cds[0].Qualifiers["gene"]);
            var def = cds[1].GeneCoords;
            Assert.Equal("26-21", def.Exons.Single().Start + "-" + def.Exons.Single().End);
            Assert.Equal(30, annot.DnaSeq.Length);
            Assert.Equal("acgtacgtacgtacgtacgtacgtacgtac", annot.DnaSeq.ToString());
        }

        [Fact]
        public void GenBankRecordWithoutSequenceLeavesTheNextRecordItsOwn()
        {
            // The first record has no ORIGIN section. The ?? in the check accepts either a null or
            // an empty sequence for it.
            const string gb =
                "LOCUS       AB000001                  30 bp    DNA     linear   PLN 15-JAN-2001\n" +
                "ACCESSION   AB000001\n" +
                "FEATURES             Location/Qualifiers\n" +
                "     CDS             3..8\n" +
                "                     /gene=\"abc\"\n" +
                "//\n" +
                "LOCUS       AB000002                  10 bp    DNA     linear   PLN 15-JAN-2001\n" +
                "ACCESSION   AB000002\n" +
                "FEATURES             Location/Qualifiers\n" +
                "     CDS             2..9\n" +
                "                     /gene=\"def\"\n" +
                "ORIGIN\n" +
                "        1 ggggcccctt\n" +
                "//\n";
            var annot = new GenomeAnnot();
            var parser = new GbParser(Text(gb), annot);

            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("AB000001", annot.Accession);
            Assert.Equal(0, annot.DnaSeq?.Length ?? 0);
            Assert.True(annot.ReadNextRecord(parser));
            Assert.Equal("AB000002", annot.Accession);
            // The second record's gene list holds only def, so the first record's gene is not
            // carried into it.
            Assert.Equal("def", annot.GeneList.Single().Qualifiers["gene"]);
            Assert.Equal("ggggcccctt", annot.DnaSeq.ToString());
        }

        [Fact]
        public void CuttingAtALongRunOfNKeepsTheBasesAfterAnEarlierShortRun()
        {
            // The runs are a at 0..99, n at 100..104, c at 105..204, n at 205..264 and g at
            // 265..364. With 10, the five-N run stays inside the first piece, while the 60-N run
            // is dropped between the two pieces.
            string seq = new string('a', 100) + new string('n', 5) + new string('c', 100) + new string('n', 60) + new string('g', 100);
            var pieces = global::NorveRel.GdnaDao.Cut(new EvvoLia.Sequence.Dna(seq), 10);
            Assert.Equal(new[] { seq.Substring(0, 205), seq.Substring(265) }, pieces.Select(p => p.SeqBuf));
        }

        [Fact]
        public void AnNInAMotifMatchesAnyBase()
        {
            // In "ttgacgaagtcc" the motif matches "gac" at index 2 and "gtc" at index 8. The
            // results come back as regex Match objects.
            var found = EvvoLia.Sequence.Dna.FindMotifs("ttgacgaagtcc", "gnc");
            Assert.Equal(new[] { "gac", "gtc" }, found.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value));
        }

        [Fact]
        public void CuttingASequenceThatBeginsWithALongRunOfNGivesNoPieceOfN()
        {
            // The leading 60 N's are dropped rather than returned as a piece, leaving only the 100
            // g's.
            string seq = new string('n', 60) + new string('g', 100);
            var pieces = global::NorveRel.GdnaDao.Cut(new EvvoLia.Sequence.Dna(seq), 0);
            Assert.Equal(new[] { seq.Substring(60) }, pieces.Select(p => p.SeqBuf));
        }
    }
}
