/*
 * Parses BED text from an in-memory stream with BedParser, leaving SkipInvalidLines off unless a
 * test turns it on. The tests check header lines, record fields, and how invalid lines are
 * handled.
 */
using System.IO;
using System.Linq;
using System.Text;
using EvvoLia.Features;
using NorveRel.Bed;
using Qualara.Exceptions;
using Xunit;

namespace Garvanor.Tests.NorveRel
{
    /// <summary>
    /// Reading a BED file into its records: track lines kept as headers, the separator found from
    /// the first data line, and the optional name, score and strand columns.
    /// </summary>
    public class BedParsingTests
    {
        private static BedFile Parse(string text, bool skipInvalidLines = false)
        {
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(text)))
                return new BedParser { SkipInvalidLines = skipInvalidLines }.ParseFromStream(stream);
        }

        [Fact]
        public void RecordsTakeTheirColumns_StrandTextMapsToStrandType()
        {
            // The "# comment" line becomes neither a header nor a record. A score of "." and a
            // strand of "." stand for unset values.
            var bed = Parse("track name=genes\n# comment\nchr1\t10\t20\tgeneA\t7.9\t-\nchr1\t30\t40\tgeneB\t.\t.\nchr2\t5\t9\tgeneC\t1\t?\n");

            Assert.Equal(new[] { "track name=genes" }, bed.HeaderLines.ToArray());
            Assert.Equal(3, bed.Records.Count);
            var a = bed.Records[0];
            Assert.Equal("chr1", a.ChromName);
            Assert.Equal(10, a.Start);
            Assert.Equal(20, a.End);
            Assert.Equal("geneA", a.Name);
            // A score of 7.9 is read as 7, so the fraction is cut off rather than rounded.
            Assert.Equal(7, a.Score);
            Assert.Equal(StrandType.Negative, a.Strand);
            Assert.Null(bed.Records[1].Score);
            Assert.Equal(StrandType.Unknown, bed.Records[1].Strand);
            Assert.Equal(StrandType.Positive, bed.Records[2].Strand);
        }

        [Fact]
        public void BadLinesAreSkippedWhenAsked_AndAChangedColumnCountFails()
        {
            // These lines are space-separated. The second has an end of 0 below its start of 30
            // and is skipped, leaving starts 10 and 40.
            var bed = Parse("chr1 10 20\nchr1 30 0\nchr1 40 50\n", skipInvalidLines: true);
            Assert.Equal(new[] { 10, 40 }, bed.Records.Select(r => r.Start).ToArray());

            // Without skipping, a second line with four columns after a first line with three
            // throws QualaraException.
            Assert.Throws<QualaraException>(() => Parse("chr1\t10\t20\nchr1\t30\t40\tx\n"));
        }
    }
}
