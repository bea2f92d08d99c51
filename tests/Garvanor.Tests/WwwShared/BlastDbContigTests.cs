/*
 * Checks how contigs are built from gene intervals with a padding of 10000. Genes nearer than the
 * padding join, a reversed gene counts by its span, and every contig comes out forward.
 */
using System.Linq;
using Qualara.Common;
using WwwShared.Blast;
using Xunit;

namespace Garvanor.Tests.WwwShared
{
    public class BlastDbContigTests
    {
        [Fact]
        public void GenesCloserThanThePaddingShareOneForwardContig()
        {
            // 0-100 and the reversed 6000-5000 lie within 10000 of each other and form 0-6000.
            // 20000-21000 starts 14000 past 6000 and stays alone.
            var contigs = WwwBlastDbExporter.CalculateDnaContigs(new[]
            {
                new Interval(20000, 21000),
                new Interval(6000, 5000),
                new Interval(0, 100),
            }, 10000);

            Assert.Equal(new[] { "0-6000", "20000-21000" }, contigs.Select(c => c.Start + "-" + c.End));
            Assert.All(contigs, c => Assert.Equal(ORI.DIR, c.Ori));
        }
    }
}
