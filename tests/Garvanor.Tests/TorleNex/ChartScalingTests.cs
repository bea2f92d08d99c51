/*
 * Checks the normalized chart models. The logarithmic model maps values into -1 to 1, with the
 * largest magnitude at the ends, zero kept at zero and the sign kept on both sides, and it maps
 * back to the original value. When every magnitude is equal it scales in a straight line. All-zero
 * data gives a zero range on both the logarithmic and the linear model.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using TorleNex.Chart;
using Xunit;

namespace Garvanor.Tests.TorleNex
{
    public class ChartScalingTests
    {
        private static ChartModelLogarithmicNormalized Model(params float[] values)
        {
            // Ids start at 1, so each value gets its own NumId.
            var items = values.Select((v, i) => new ChartModelValue<float>(new NumId((long) i + 1), v)).ToList();
            return new ChartModelLogarithmicNormalized(items);
        }

        [Fact]
        public void LogScalePutsTheLargestMagnitudeAtOneAndKeepsSignAndZero()
        {
            // The largest magnitude, 1000, appears with both signs, so it sets both ends of the
            // range.
            var model = Model(2, 1000, -1000, 0);

            Assert.Equal(1f, model.OriginalValueToNormalized(1000), 4);
            Assert.Equal(-1f, model.OriginalValueToNormalized(-1000), 4);
            Assert.Equal(0f, model.OriginalValueToNormalized(0));
            var two = model.OriginalValueToNormalized(2);
            // 2 must land strictly inside the range, and the round trip must return 2 to three
            // decimals.
            Assert.InRange(two, 0.01f, 0.99f);
            Assert.Equal(2f, model.NormalizedValueToOriginal(two), 3);
            Assert.Equal(1f, model.NormalizedValueMax, 4);
            Assert.Equal(-1f, model.NormalizedValueMin, 4);
        }

        [Fact]
        public void EqualMagnitudesScaleLinearly()
        {
            // The only magnitude is 5, so it maps to 1 and 2.5 lands halfway at 0.5.
            var model = Model(5, -5);

            Assert.Equal(1f, model.OriginalValueToNormalized(5), 4);
            Assert.Equal(0.5f, model.OriginalValueToNormalized(2.5f), 4);
            Assert.Equal(5f, model.NormalizedValueToOriginal(1), 4);
        }

        [Fact]
        public void AllZeroValuesGiveZeroRangesOnBothScales()
        {
            // With every value zero there is no magnitude to scale by, yet both models must still
            // report 0 for both ends.
            var zeros = new List<ChartModelValue<float>> { new ChartModelValue<float>(new NumId(1L), 0), new ChartModelValue<float>(new NumId(2L), 0) };
            var log = new ChartModelLogarithmicNormalized(zeros);
            var linear = new ChartModelLinearNormalized(zeros);

            Assert.Equal(0f, log.NormalizedValueMax);
            Assert.Equal(0f, log.NormalizedValueMin);
            Assert.Equal(0f, linear.NormalizedValueMax);
            Assert.Equal(0f, linear.NormalizedValueMin);
        }
    }
}
