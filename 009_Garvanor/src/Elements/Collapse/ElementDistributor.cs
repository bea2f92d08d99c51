/*
 * Two strategies for assigning vertical positions to stackable elements. The flat one puts every
 * element on a single row. The stacked one places each element's span at the first level the level
 * distributor gives it, and sets the row to start plus pitch times that level. Both return whether
 * any element moved, and report the last row offset and the number of levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using IStackableElement = Garvanor.Elements.Collapse.IStackableElement;
using IElementDistributor = Garvanor.Elements.Collapse.IElementDistributor;

namespace Garvanor.Elements.Collapse
{
    public class FlatElementDistributor : IElementDistributor
    {
        public bool ArrangeElements(IEnumerable<IStackableElement> elements, int start, int pitch, out int maxOffset)
        {
            bool didchange = false;
            foreach (IStackableElement element in elements)
            {
                // Level2 is reset only for elements that move; elements already at start keep
                // their Level2.
                if (element.StackedCoordinate != start)
                {
                    element.StackedCoordinate = start;
                    element.Level2 = 0;
                    didchange = true;
                }
            }
            maxOffset = start;
            NLevels = 1;
            return didchange;
        }

        public int NLevels { get; set; }

    }

    public class StackedElementDistributor : IElementDistributor
    {
        protected LevelDistributorForSorted LevelDistributor;

        public virtual bool IgnorePointElements { get; set; }

        public StackedElementDistributor()
        {
            LevelDistributor = new LevelDistributorForSorted();
            IgnorePointElements = true;
        }

        public virtual bool ArrangeElements(IEnumerable<IStackableElement> elements, int start, int pitch, out int maxOffset)
        {
            bool didchange = false;
            // A fresh level distributor on each call stops placements from an earlier layout from
            // occupying levels.
            LevelDistributor = new LevelDistributorForSorted();
            // By default, elements spanning one nucleotide or less are skipped and keep their
            // current position.
            IEnumerable<IStackableElement> relevantElements = IgnorePointElements ? elements.Where(el => el.Span.Length > 1) : elements;
            foreach (IStackableElement element in relevantElements)
            {
                int level = LevelDistributor.PlaceInterval(element.Span, false);
                int newY = start + pitch * level;
                if (element.StackedCoordinate != newY)
                {
                    element.StackedCoordinate = newY;
                    // Level2 is twice the level, so ColAnnotElement.Y places level k at k whole
                    // shelf pitches; this distributor never produces odd half-shelf values.
                    element.Level2 = (short)(level * 2);
                    didchange = true;
                }
            }

            // LastLevel comes from the distributor and covers only levels placed in this call.
            maxOffset = LevelDistributor.LastLevel * pitch + start;
            NLevels = LevelDistributor.LastLevel + 1;
            return didchange;
        }

        public int NLevels { get; set; }


    }
}
