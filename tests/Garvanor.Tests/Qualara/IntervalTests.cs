/*
 * Checks the interval arithmetic used on sequences: merging overlapping intervals, cutting a
 * fragment's text down to an overlap, taking orientation from the order of the two ends, and
 * mapping into a reversed frame. It also checks an R-tree of intervals that still answers overlap
 * queries after growing several levels deep and after a removal.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Common.SearchTree;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Sequence intervals (both ends inclusive, Start to End giving the strand) and the interval
    /// searches that the readers compute with.
    /// </summary>
    public class IntervalTests
    {
        [Fact]
        public void IntervalsMergeIntersectAndCutTheirSequence()
        {
            // The input is unsorted and the result comes back sorted. 1-5 and 5-9 share position 5
            // and merge into 1-9, while 20-30 and 31-40 only touch and stay apart.
            var merged = IntervalUtils.ConcatenateIntervals(new[] { new Interval(20, 30), new Interval(1, 5), new Interval(5, 9), new Interval(31, 40) })
                .Select(i => i.Left + "-" + i.Right);
            Assert.Equal(new[] { "1-9", "20-30", "31-40" }, merged);

            var fragment = new KeyValuePair<Interval, string>(new Interval(10, 19), "abcdefghij");
            // 10-19 against 13-30 overlaps on 13-19, so the text drops the three characters at
            // positions 10 to 12 and keeps seven.
            var cut = IntervalUtils.IntersectFragments(fragment, new Interval(13, 30));
            Assert.Equal("defghij", cut.Value);
            Assert.Equal(7, cut.Key.Length);
            // With no overlap, the returned pair carries a null Key.
            Assert.Null(IntervalUtils.IntersectFragments(fragment, new Interval(30, 40)).Key);

            // Start above End marks the opposite strand, and both ends count, so 50 down to 41 is
            // ten positions.
            var reverse = new Interval(50, 41);
            Assert.Equal(ORI.OPP, reverse.Ori);
            Assert.Equal(10, reverse.Length);
            // The overlap 41-45 keeps the reversed orientation of the receiver.
            Assert.Equal(new Interval(45, 41), reverse.Intersection(new Interval(30, 45)));
            // Within the reversed reference running from 100 down to 0, positions 90-95 lie 5 to
            // 10 from its start at 100.
            Assert.Equal(new Interval(5, 10), IntervalUtils.TranslateInterval(new Interval(90, 95), new Interval(100, 0)));
        }

        [Fact]
        public void RTreeFindsTheValuesOfOverlappingIntervalsAfterSplits()
        {
            // Twenty entries under the argument 3 leave the tree more than two levels high.
            var tree = new RTree<int, string>(3);
            for (var i = 0; i < 20; i++)
            {
                tree.Add(new Interval<int>(i * 10, i * 10 + 5), new[] { "v" + i });
            }

            Assert.True(tree.Height > 2);
            // Entry i covers i*10 to i*10+5, so 44-61 touches 40-45, 50-55 and 60-65.
            Assert.Equal(new[] { "v4", "v5", "v6" }, tree.Search(new Interval<int>(44, 61)).OrderBy(v => v));
            // 6-9 falls in the gap between 0-5 and 10-15.
            Assert.Empty(tree.Search(new Interval<int>(6, 9)));
            // Removal takes the same interval that was added.
            tree.Remove(new Interval<int>(50, 55));
            Assert.Equal(new[] { "v4", "v6" }, tree.Search(new Interval<int>(44, 61)).OrderBy(v => v));
        }
    }
}
