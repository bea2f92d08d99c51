using System.Collections.Generic;
using Qualara.Db;
using global::Garvanor.Tiles.Snp;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// The SNP view orders its lanes once the distance of every requested chromosome lane is in:
    /// the collector reports only when the supplied keys match the requested ones, keeps the first
    /// value of a key, and a lane taken away while pending no longer holds the ordering back.
    /// </summary>
    public class SnpLaneDistanceTests
    {
        private static ChromLaneKey Key(long chrom, long lane) => new ChromLaneKey(new NumId(chrom), new NumId(lane));

        [Fact]
        public void ReportsOnceEveryRequestedLaneIsSuppliedAndKeepsTheFirstValue()
        {
            var collector = new KeyValueCollector<ChromLaneKey, float>();
            IDictionary<ChromLaneKey, float> collected = null;
            collector.AllValuesCollected += (s, e) => collected = e.CollectedValues;
            collector.Request(Key(1, 1), Key(1, 2));

            Assert.True(collector.Supply(Key(1, 1), 0.5f));
            Assert.Null(collected);
            Assert.False(collector.Supply(Key(1, 1), 0.9f));
            Assert.True(collector.Supply(Key(1, 2), 0.25f));

            Assert.NotNull(collected);
            Assert.Equal(2, collected.Count);
            Assert.Equal(0.5f, collected[Key(1, 1)]);
        }

        [Fact]
        public void RemovingAPendingLaneCompletesTheCollection()
        {
            var collector = new KeyValueCollector<ChromLaneKey, float>();
            int reports = 0;
            collector.AllValuesCollected += (s, e) => reports++;
            collector.Request(Key(2, 1), Key(2, 2));
            collector.Supply(Key(2, 1), 1f);
            Assert.Equal(0, reports);

            collector.Remove(Key(2, 2));

            Assert.Equal(1, reports);
        }
    }
}
