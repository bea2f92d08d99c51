using System;
using System.Collections.Generic;

using Qualara.Common;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    public class SpanningIndexedMapRegion : Interval<IndexedMapPosition>, IEnumerable<IndexedMapRegion>
    {
        public SpanningIndexedMapRegion (IndexedMapPosition start, IndexedMapPosition end)
            : base (start, end)
        {
        }

        public SpanningIndexedMapRegion (int startMapIndex, int startPosition, int endMapIndex, int endPosition)
            : this (new IndexedMapPosition (startMapIndex, startPosition), new IndexedMapPosition (endMapIndex, endPosition))
        {
        }

        public bool Contains (IIndexedMapRegion indexedMapRegion)
        {
            if (indexedMapRegion == null)
            {
                throw new ArgumentNullException ("indexedMapRegion");
            }
            // return its start is after my start and its end is before my end
            // the map index is explicitly checked to ensure that it is NOT spanning
            // (should it be spanning, the map index will not be a perfect match)
            int startMatch = this.Start.Index.CompareTo (indexedMapRegion.Index);
            int endMatch = this.End.Index.CompareTo (indexedMapRegion.Index);
            if (startMatch <= 0 && endMatch >= 0)
            {
                // A side on another map reaches past the region, so it counts as -2 (start) or 2 (end).
                int positionMatch = (startMatch == 0 ? 0 : -2) + (endMatch == 0 ? 0 : 2);
                if (startMatch == 0)
                {
                    positionMatch += Start.Position.CompareTo (indexedMapRegion.Start) + Start.Position.CompareTo (indexedMapRegion.End);
                }
                if (endMatch == 0)
                {
                    positionMatch += End.Position.CompareTo (indexedMapRegion.Start) + End.Position.CompareTo (indexedMapRegion.End);
                }
                return Math.Abs (positionMatch) <= 2;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Yields one region per map index, Start.Index to End.Index inclusive; none if Start.Index
        /// is greater. For example, (2,500) to (4,100) gives map 2 from 500 to Int32.MaxValue, map
        /// 3 from 1 to Int32.MaxValue, and map 4 from 1 to 100.
        /// </summary>
        public IEnumerator<IndexedMapRegion> GetEnumerator ()
        {
            for (int index = Start.Index; index <= End.Index; ++index)
            {
                // Maps after the first start at position 1, and maps before the last end at
                // Int32.MaxValue, so each middle map is covered whole.
                int start = (index == Start.Index ? Start.Position : 1);
                int end = (index == End.Index ? End.Position : Int32.MaxValue);
                yield return new IndexedMapRegion (index, start, end);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
        {
            return this.GetEnumerator ();
        }

        public override string ToString ()
        {
            // Joins the two positions' own text with a hyphen.
            return String.Format ("{0}-{1}", this.Start, this.End);
        }
    }
}
