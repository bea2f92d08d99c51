/*
 * Collects gene coordinates into one locus. Add folds each item's span into the locus span through
 * GrowOri and appends the item, so the list keeps insertion order. Touches accepts an item only
 * when its orientation equals the locus span's and the spans touch. Clear swaps in a fresh
 * Interval and empties the list, which lets one instance be refilled, as LocusEnumerable does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace EvvoLia.Annotation
{
    public class Locus : IEnumerable<GeneCoords>
    {
        protected QualaraList<GeneCoords> annots;

        private Interval span;
        public Interval Span { get { return span; } }

        public int Count { get { return annots.Count; } }

        public IComparer<int> CoordComparer { get { return Span.CoordComparer; } }


        IEnumerator<GeneCoords> IEnumerable<GeneCoords>.GetEnumerator()
        {
            return (annots as IEnumerable<GeneCoords>).GetEnumerator();
        }

        public virtual IEnumerator GetEnumerator()
        {
            return (annots as IEnumerable<GeneCoords>).GetEnumerator();
        }

        public Locus()
        {
            span = new Interval();
            annots = new QualaraList<GeneCoords>();
        }

        public bool IsEmpty()
        {
            return annots.Count == 0;
        }

        /// <summary>
        /// Unlike LocusEnumerable.AnnotTouchesLocus, this also requires a matching Ori.
        /// </summary>
        public bool Touches(GeneCoords gc)
        {
            return span.Ori == gc.Span.Ori && span.Touches(gc.Span);
        }

        public virtual void Add(GeneCoords gc)
        {
            span.GrowOri(gc.Span);
            annots.Add(gc);
        }

        /// <summary>
        /// The span is replaced rather than shrunk, because Add only ever grows it.
        /// </summary>
        public virtual void Clear()
        {
            span = new Interval();
            annots.Clear();
        }

        public GeneCoords this[int index]
        {
            get
            {
                return annots[index];
            }
        }

        public GeneCoords[] ToArray()
        {
            return annots.ToArray();
        }
    }
}
