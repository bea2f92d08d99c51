/*
 * Runs the base stacked arrangement, then moves every odd-indexed interval in each level up by
 * half a pitch if it touches nothing in the next level, which staggers the layout. Elements are
 * wrapped so that the level lists hold IntervalD values, while coordinate and Level2 writes reach
 * the original elements. maxOffset grows by half a pitch when an item in the top level moved.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Garvanor.Elements.Collapse
{
    public class StaggeredElementDistributor : StackedElementDistributor
    {
        public StaggeredElementDistributor() : base()
        {}

        public override bool ArrangeElements(IEnumerable<IStackableElement> elements, int start, int pitch, out int maxOffset)
        {
            var elementWrappers = elements.Select(el => new ElementWrapper(el)).ToList();
            if (elementWrappers.Count == 0) {
                // With no elements nothing is arranged, so the extent is just the start.
                maxOffset = start;
                return false;
            }
            
            // Integer division, so a pitch of 5 gives a shift of 2.
            var halfPitch = pitch / 2;
            var result = base.ArrangeElements(elementWrappers.OfType<IStackableElement>(), start, pitch, out maxOffset);
            var lastLevelUsed = false;

            for (var i = 0; i <= LevelDistributor.LastLevel; i++)
            {
                var curLevelIntervals = LevelDistributor.Levels[i];
                var nextLevelIntervals = i < LevelDistributor.LastLevel ? LevelDistributor.Levels[i + 1] : null;
                // Visits indices 1, 3, 5 and so on, so neighbouring items in a level alternate
                // between the plain and the shifted position.
                for (var j = 1; j < curLevelIntervals.Count; j += 2) {
                    var el = (ElementWrapper) curLevelIntervals[j];
                    // Point-like elements (length below 2) keep their coordinate when
                    // IgnorePointElements is set.
                    if (IgnorePointElements && el.Span.Length < 2)
                        continue;
                    // The top level has no next level, so its odd items always move.
                    if (nextLevelIntervals == null || !nextLevelIntervals.Any(el.Touches)) {
                        el.StackedCoordinate += halfPitch;
                        // Raising Level2 by one marks the half step between two whole levels.
                        el.Level2++;
                        result = true;
                        if (i == LevelDistributor.LastLevel) // highest level item
                            lastLevelUsed = true;
                    }
                }
            }

            if (lastLevelUsed) {
                maxOffset += halfPitch;
            }
            
            return result;
        }

        /// <summary>
        /// Copies the element's start, end and Ori into itself so it can sit in the level lists as
        /// an interval; StackedCoordinate and Level2 read from and write to the wrapped element.
        /// </summary>
        internal class ElementWrapper : IntervalD, IStackableElement
        {
            internal readonly IStackableElement Element;

            public ElementWrapper (IStackableElement element) : base (element.Span.Start, element.Span.End, element.Span.Ori)
            {
                this.Element = element;
            }

            public IntervalD Span
            {
                get { return this; }
            }

            public int StackedCoordinate
            {
                get { return Element.StackedCoordinate; }
                set { Element.StackedCoordinate = value; }
            }

            public short Level2
            {
                get { return Element.Level2; }
                set { Element.Level2 = value; }
            }
        }
    }
}
