/*
 * Builds a complete little-endian BigWig in memory, reads it back through BbiStreamReader and
 * checks the chromosome name map and the items of the one data section. The constant offsets and
 * the written byte counts must agree, or the reader seeks into the wrong place. The query works on
 * chromosome index 0 and returns sections, which are then expanded into items.
 */
using System.IO;
using System.Linq;
using Qualara.BrowserExtensibleData.BigBinaryIndexed;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// BigWig reading: the header, the chromosome B+ tree, the R+ tree index and a data section.
    /// </summary>
    public class BigWigTests
    {
        /// <summary>
        /// A little-endian BigWig of one chromosome ("chr1", index 0) and one uncompressed
        /// fixedStep section: start 100, step 10, span 5, values 1, 2 and 3.
        /// </summary>
        static MemoryStream SmallBigWig()
        {
            // The offsets follow from the byte counts written: 64 header bytes, 48 bytes of
            // chromosome tree (64 to 112), 36 bytes of data (112 to 148) and 84 bytes of R+ tree
            // index (148 to 232).
            const long chromTree = 64, data = 112, index = 148;
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(0x888FFC26u); w.Write((short)4); w.Write((short)0);
            w.Write(chromTree); w.Write(data); w.Write(index);
            w.Write((short)0); w.Write((short)0); w.Write(0L); w.Write(0L); w.Write(0); w.Write(0L);

            w.Write(0x78CA8C91u); w.Write(1); w.Write(4); w.Write(8); w.Write(1L); w.Write(0L);
            w.Write((byte)1); w.Write((byte)0); w.Write((short)1);
            w.Write("chr1".ToCharArray()); w.Write(0); w.Write(1000);

            // Section header: chromosome 0, start 100, end 125, step 10, span 5. Item i therefore
            // covers 100 + 10·i up to that plus 5, which gives 100-105, 110-115 and 120-125.
            w.Write(0); w.Write(100); w.Write(125); w.Write(10); w.Write(5);
            w.Write((byte)3); w.Write((byte)0); w.Write((short)3);
            w.Write(1f); w.Write(2f); w.Write(3f);

            w.Write(0x2468ACE0u); w.Write(256); w.Write(1L); w.Write(0); w.Write(100); w.Write(0); w.Write(125);
            w.Write(232L); w.Write(1024); w.Write(0);
            w.Write((byte)1); w.Write((byte)0); w.Write((short)1);
            // The single leaf covers chromosome 0 from 100 to 125 and points at the data section,
            // whose size is index - data = 36 bytes.
            w.Write(0); w.Write(100); w.Write(0); w.Write(125); w.Write(data); w.Write(index - data);
            w.Flush();
            // Fails when the offsets above no longer match what was written.
            Assert.Equal(232, stream.Length);
            return stream;
        }

        [Fact]
        public void SectionsOfTheQueriedRegionGiveTheirValuesOnTheirChromosome()
        {
            var bigWig = (BigWigStream)new BbiStreamReader(SmallBigWig()).Read();

            Assert.Equal("chr1", bigWig.IndexToMapMapping[0]);
            var items = bigWig.GetBigWigItemSections(new SpanningIndexedMapRegion(0, 0, 0, 1000)).SelectMany(s => s.ToList());
            Assert.Equal(new[] { "chr1:100-105=1", "chr1:110-115=2", "chr1:120-125=3" },
                items.Select(i => $"{i.MapName}:{i.Start}-{i.End}={i.Value}"));
            // 300-400 overlaps no leaf range (100-125), so no section comes back.
            Assert.Empty(bigWig.GetBigWigItemSections(new SpanningIndexedMapRegion(0, 300, 0, 400)));
        }
    }
}
