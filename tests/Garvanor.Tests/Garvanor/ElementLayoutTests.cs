/*
 * Runs StackedLocusDistributor over hand-built spans and checks each element's row offset, its
 * level and the reported maximum offset and level count. A worked trace: a (10–20) takes offset 5.
 * b (15–30) overlaps a and goes to the second row, 5 + 10 = 15, level 2. c (25–40) clears a, so it
 * is back at 5, as is d (100–110).
 */
using System.Collections.Generic;
using Qualara.Common;
using global::Garvanor.Elements.Collapse;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// Elements whose spans touch form one locus and are stacked into rows so that none overlap;
    /// a locus that touches nothing before it starts again on the first row.
    /// </summary>
    public class ElementLayoutTests
    {
        private class Stackable : IStackableElement
        {
            public Stackable(double left, double right) { Span = new IntervalD(left, right); }
            public IntervalD Span { get; }
            /// <summary>
            /// -1 marks an element that was never placed, which the point test relies on.
            /// </summary>
            public int StackedCoordinate { get; set; } = -1;
            public short Level2 { get; set; }
        }

        [Fact]
        public void TouchingElementsStackAndASeparateLocusStartsOnTheFirstRow()
        {
            var a = new Stackable(10, 20);
            var b = new Stackable(15, 30);
            var c = new Stackable(25, 40);
            var d = new Stackable(100, 110);
            var distributor = new StackedLocusDistributor();

            // 5 is the first row's offset and 10 the step between rows: the second row sits at 5 +
            // 10 = 15.
            distributor.ArrangeElements(new List<IStackableElement> { a, b, c, d }, 5, 10, out int maxOffset);

            Assert.Equal(5, a.StackedCoordinate);
            Assert.Equal(15, b.StackedCoordinate);
            Assert.Equal(2, b.Level2);
            Assert.Equal(5, c.StackedCoordinate);
            Assert.Equal(5, d.StackedCoordinate);
            // The largest offset used is the second row's, 15, so two levels.
            Assert.Equal(15, maxOffset);
            Assert.Equal(2, distributor.NLevels);
        }

        [Fact]
        public void PointElementsAreLeftWhereTheyAreWhenIgnored()
        {
            var point = new Stackable(50, 50);
            var span = new Stackable(50, 60);
            var distributor = new StackedLocusDistributor { IgnorePointElements = true };

            distributor.ArrangeElements(new List<IStackableElement> { point, span }, 0, 10, out int _);

            // With IgnorePointElements, the zero-width span at 50 keeps its -1.
            Assert.Equal(-1, point.StackedCoordinate);
            // The real span takes the first row at offset 0.
            Assert.Equal(0, span.StackedCoordinate);
            Assert.Equal(1, distributor.NLevels);
        }
    }
}
