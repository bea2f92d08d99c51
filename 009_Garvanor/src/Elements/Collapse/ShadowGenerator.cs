using System.Collections.Generic;
using Qualara.Common;

namespace Garvanor.Elements.Collapse
{
    public class ShadowGenerator
    {
        private readonly List<Interval> intervals;

        public ShadowGenerator()
        {
            intervals = new List<Interval>();
        }

        public ShadowGenerator(IEnumerable<Interval> spans) : this()
        {
            foreach (var locus in spans)
                AddElement(locus);
        }

        /// <summary>
        /// Merges the span into the first touching interval. A span that bridges two existing
        /// intervals does not join them.
        /// </summary>
        public void AddElement(Interval span)
        {
            // check if item touches an existing interval and grow the first one found
            foreach (var locus in intervals)
            {
                if (locus.Touches(span))
                {
                    locus.GrowOri(span);
                    return;
                }
            }

            // if the item cannot be added to an existing interval, start a new one
            intervals.Add(new Interval(span.Start, span.End));
        }

        public IEnumerable<Interval> GenerateShadows()
        {
            // Sorts in place and returns the internal list itself, not a copy.
            intervals.Sort((a, b) => a.Left.CompareTo(b.Left));

            return intervals;
        }
    }
}
