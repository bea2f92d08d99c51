using System.Collections.Generic;
using System.Linq;
using NorveRel.SnpModels;
using Qualara.Common;
using Qualara.Db;
using global::Garvanor.Tiles.Quant;
using Xunit;

namespace Garvanor.Tests.Garvanor.NGS
{
    /// <summary>
    /// A coverage lane of a tile bins its region at halving bin sizes, and the zoom picks the
    /// coarsest bins no wider than a pixel: each pixel then shows its bin's peak. Zoomed in to a
    /// pixel a base, the lane shows each base's own value.
    /// </summary>
    public class QuantTileBinningTests
    {
        private static CoverageSubLane Lane()
        {
            var coverage = new Dictionary<int, byte>();
            for (var pos = 0; pos < 400; pos++)
                coverage[pos] = (byte)(pos / 100 + 1);
            coverage[50] = 9;
            var region = new Interval(0, 399);
            var data = new NucCoverage();
            data.Merge(region, coverage);
            var lane = new CoverageSubLane(new NumId(7), "sample");
            // As a coverage tile does: a quarter of its region for the coarsest bins.
            lane.BuildQuantMaps<byte>(CoverageSubLane.MAX_LAYERS, region.Length / 4, region, data);
            return lane;
        }

        [Fact]
        public void EachPixelShowsThePeakOfItsBin()
        {
            var samples = Lane().GetSamples(0.01, new Interval(0, 3), 0).ToDictionary(s => s.Key, s => s.Value);

            Assert.Equal(9, samples[0]);
            Assert.Equal(2, samples[1]);
            Assert.Equal(4, samples[3]);

            // At two pixels a bin of 100 the 50-base bins are used: the peak stays in the first.
            var finer = Lane().GetSamples(0.02, new Interval(0, 3), 0).ToDictionary(s => s.Key, s => s.Value);
            Assert.Equal(9, finer[1]);
            Assert.Equal(1, finer[0]);
        }

        [Fact]
        public void ZoomedToAPixelABaseEachBaseShowsItsOwnValue()
        {
            // Three pixels from base 49 on.
            var samples = Lane().GetSamples(1, new Interval(0, 2), 49).ToDictionary(s => s.Key, s => s.Value);

            Assert.Equal(new[] { 1.0, 9.0, 1.0 }, new[] { samples[0], samples[1], samples[2] });
        }
    }
}
