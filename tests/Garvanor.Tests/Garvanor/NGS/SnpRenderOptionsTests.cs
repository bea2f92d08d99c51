using Qualara.Db;
using global::Garvanor.Tracks.Snp;
using Xunit;
using static NorveRel.CommonModels.Snps;

namespace Garvanor.Tests.Garvanor.NGS
{
    /// <summary>
    /// The SNP view repaints its lanes only when the colouring changes and recomputes the lanes'
    /// distances only when the reference changes: a parent counts only in the modes that use it.
    /// </summary>
    public class SnpRenderOptionsTests
    {
        private static SnpRenderOptions Options(ColorMode mode, long p1, long p2) =>
            new SnpRenderOptions { ColorMode = mode, Parent1Id = new NumId(p1), Parent2Id = new NumId(p2) };

        [Fact]
        public void ASecondParentCountsOnlyWhenTwoParentsAreCompared()
        {
            Assert.True(Options(ColorMode.SelGenotype, 1, 2).SnpColorOptionsEqual(Options(ColorMode.SelGenotype, 1, 9)));
            Assert.True(Options(ColorMode.SelGenotype, 1, 2).DistanceMetricEquals(Options(ColorMode.SelGenotype, 1, 9)));

            Assert.False(Options(ColorMode.TwoParents, 1, 2).SnpColorOptionsEqual(Options(ColorMode.TwoParents, 1, 9)));
            Assert.False(Options(ColorMode.TwoParents, 1, 2).DistanceMetricEquals(Options(ColorMode.TwoParents, 1, 9)));
        }

        [Fact]
        public void DisplayFlagsChangeTheColouringButNotTheDistances()
        {
            var before = Options(ColorMode.RefGenome, 1, 2);
            var after = Options(ColorMode.RefGenome, 3, 4);
            after.VariantsOnly = true;
            after.ShowCoverage = true;

            Assert.False(before.SnpColorOptionsEqual(after));
            Assert.True(before.DistanceMetricEquals(after));
            Assert.False(before.DistanceMetricEquals(Options(ColorMode.SelGenotype, 1, 2)));
        }

        /// <summary>
        /// On the Reference genome colouring a heterozygous call (a VCF sample's 0/1) is drawn in
        /// its lane's right third in green, also where no reference or off-reference call shares its pixel row.
        /// </summary>
        [Fact]
        public void AHeterozygousCallAloneInItsRowIsDrawnGreen()
        {
            using (var lane = new System.Drawing.Bitmap(30, 100))
            {
                var het = new global::NorveRel.SnpModels.SnpModel(50, 'a', 'g', @ref: 'a');
                global::Garvanor.Tiles.Snp.SnpRenderUtils.PaintSnps(new[] { het }, null, null, null,
                    new SnpRenderOptions { ColorMode = ColorMode.RefGenome }, false, 100, lane);
                Assert.Equal(System.Drawing.Color.Green.ToArgb(), lane.GetPixel(25, 50).ToArgb());
            }
        }

        /// <summary>
        /// In the sliding window with the gradient, a lane whose reference and off-reference calls
        /// balance in every window is drawn: their shared pixel row comes out in both red and blue.
        /// </summary>
        [Fact]
        public void ABalancedLaneIsDrawnInTheGradientWindow()
        {
            using (var lane = new System.Drawing.Bitmap(30, 100))
            {
                var snps = new[] { new global::NorveRel.SnpModels.SnpModel(100, 'a', 'a', @ref: 'a'), new global::NorveRel.SnpModels.SnpModel(101, 'g', 'g', @ref: 'a') };
                global::Garvanor.Tiles.Snp.SnpRenderUtils.CalcAndRenderSnpHistogram(snps, null, null, null,
                    new SnpRenderOptions { ColorMode = ColorMode.RefGenome, SlidingWindow = true, UseGradient = true }, false, 200, 2, lane, 2);
                var row = lane.GetPixel(20, 50);
                Assert.True(row.R > 0 && row.B > 0, row.ToString());
            }
        }
    }
}
