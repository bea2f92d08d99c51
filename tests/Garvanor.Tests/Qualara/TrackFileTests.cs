/*
 * Feeds BED and WIG text through in-memory UTF-8 streams to BedReader and WigReader, then checks
 * the items they yield. BED positions move up by one, and the number of columns in a line decides
 * which item type it becomes. WIG text is read as sections, each itself an enumerable of items,
 * with one item per value. fixedStep and variableStep sections keep their own coordinates, while
 * four-column lines shift up by one.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.BrowserExtensibleData;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// BED and WIG track files, read the way track import reads them.
    /// </summary>
    public class TrackFileTests
    {
        static Stream Utf8(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void BedColumnsDecideTheItemKindAndPositionsMoveUpByOne()
        {
            // Of these five lines, the track line and the comment line yield no items, which
            // leaves three.
            const string bed =
                "track name=t\n" +
                "# note\n" +
                "chr1\t0\t100\n" +
                "chr2\t10\t60\tg1\t500\t-\t20\t50\t255,0,0\t2\t10,20\t0,30\n" +
                "chr1\t5\t6\tlink7\tdescription\n";
            using (var reader = new BedReader(Utf8(bed)))
            {
                var items = reader.Read().ToList();

                Assert.Equal(3, items.Count);
                Assert.Equal("chr1", items[0].MapName);
                // chr1 0 100 gives Start 1 and End 101: both ends are raised by one.
                Assert.Equal(1, items[0].Start);
                Assert.Equal(101, items[0].End);
                var gene = Assert.IsType<StandardBedItem>(items[1]);
                Assert.Equal("g1", gene.Name);
                Assert.Equal('-', gene.Strand);
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), gene.Color.ToArgb());
                // Blocks stay relative offsets with an inclusive end of start + size − 1: sizes 10
                // and 20 at offsets 0 and 30 give 0–9 and 30–49, neither shifted nor offset by the
                // chromStart 10.
                Assert.Equal(new[] { "0-9", "30-49" }, gene.Blocks.Select(b => b.Start + "-" + b.End));
                // A five-column line yields a BedDetailItem, and its fourth column becomes LinkId.
                Assert.Equal("link7", Assert.IsType<BedDetailItem>(items[2]).LinkId);
            }
        }

        [Fact]
        public void WigSectionsGiveOneItemPerValue()
        {
            const string wig =
                "track type=wiggle_0\n" +
                "fixedStep chrom=chr1 start=100 step=10 span=5\n" +
                "1.5\n" +
                "2\n" +
                "variableStep chrom=chr2 span=3\n" +
                "7 0.25\n" +
                "20 4\n" +
                "\n";
            using (var reader = new WigReader(Utf8(wig)))
            {
                var items = reader.Read().SelectMany(section => section.ToList()).ToList();

                // Each item ends at start + span with no shift: fixedStep gives 100 and 110 (step
                // 10, span 5), and variableStep gives 7–10 and 20–23 (span 3). The trailing blank
                // line yields nothing.
                Assert.Equal(new[] { "chr1:100-105=1.5", "chr1:110-115=2", "chr2:7-10=0.25", "chr2:20-23=4" },
                    items.Select(i => $"{i.MapName}:{i.Start}-{i.End}={i.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
            }
        }

        /// <summary>All sections taken before their values are read: each header gives one section.</summary>
        [Fact]
        public void WigSectionsTakenFirstKeepTheirValues()
        {
            const string wig =
                "fixedStep chrom=chr1 start=100 step=10\n" +
                "1.5\n" +
                "variableStep chrom=chr2\n" +
                "7 0.25\n";
            using (var reader = new WigReader(Utf8(wig)))
            {
                // Take(3) on two headers yields two sections, and ToList takes both before either
                // section's values are read.
                var sections = reader.Read().Take(3).ToList();

                Assert.Equal(new[] { "chr1:100=1.5", "chr2:7=0.25" },
                    sections.SelectMany(section => section).Select(i => $"{i.MapName}:{i.Start}={i.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
            }
        }

        [Fact]
        public void AWhitespaceOnlyLineAmongFourColumnLinesIsSkipped()
        {
            const string wig =
                "chr1 0 10 1.5\n" +
                " \t \n" +
                "chr1 10 20 2\n" +
                "\n";
            using (var reader = new WigReader(Utf8(wig)))
            {
                var items = reader.Read().SelectMany(section => section.ToList()).ToList();

                // Four-column lines shift like BED, so 0 10 becomes 1–11; the whitespace-only line
                // yields no item.
                Assert.Equal(new[] { "chr1:1-11=1.5", "chr1:11-21=2" },
                    items.Select(i => $"{i.MapName}:{i.Start}-{i.End}={i.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
            }
        }
    }
}
