/*
 * Splits an ordered stream of gene coordinates into consecutive loci. Each item joins the current
 * locus while the membership predicate accepts it against that locus, and the first rejected item
 * starts the next locus. The class is its own enumerator, so both GetEnumerator methods hand back
 * this instance with its current position. One Locus object is cleared and refilled on every
 * MoveNext, so a caller must copy it, for example with ToArray, before advancing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EvvoLia;

namespace EvvoLia.Annotation
{
    public class LocusEnumerable : IEnumerable<Locus>, IEnumerator<Locus>
    {
        public delegate bool LocusMember(Locus locus, GeneCoords gc);

        IEnumerator<GeneCoords> gcEnum;
        bool sourceDone;

        Locus current;
        public Locus Current { get { return current; } }

        LocusMember locusMember;

        object IEnumerator.Current { get { return current; } }


        public LocusEnumerable(IEnumerable<GeneCoords> geneCoordsList, LocusMember locusMember)
        {
            gcEnum = geneCoordsList.GetEnumerator();
            current = null;

            this.locusMember = locusMember;
        }


        public LocusEnumerable(IEnumerable<GeneCoords> geneCoordsList)
            : this(geneCoordsList, AnnotTouchesLocus)
        { }


        public bool MoveNext()
        {
            if (sourceDone)
            {
                current = null;
                return false;
            }

            // Only on the first call, or after Reset: an empty source ends enumeration here;
            // otherwise the single reused Locus is created.
            if (current == null)
            {
                if (!gcEnum.MoveNext())
                {
                    return false;
                }
                current = new Locus();
            }

            current.Clear();

            do
            {
                GeneCoords gc = gcEnum.Current;
                // The first item of a locus is always taken. A rejected item stays as the source's
                // Current and opens the next locus. For example, with A, B, C where B touches A's
                // locus and C does not, the loci are {A, B}, then {C}.
                if (!current.IsEmpty() && !locusMember(current, gc))
                {
                    break;
                }

                current.Add(gc);
                // Reaching the end of the source is remembered, so the next call returns false
                // without touching gcEnum.
                sourceDone = !gcEnum.MoveNext();
            } while (!sourceDone);

            if (current.IsEmpty())
            {
                current = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Default predicate: span contact only, without the orientation check of Locus.Touches.
        /// </summary>
        public static bool AnnotTouchesLocus(Locus loc, GeneCoords gc)
        {
            return loc.Span.Touches(gc.Span);
        }


        public void Reset()
        {
            current = null;
            sourceDone = false;
            gcEnum.Reset();
        }

        IEnumerator<Locus> IEnumerable<Locus>.GetEnumerator()
        {
            return this;
        }

        public IEnumerator GetEnumerator()
        {
            return this;
        }

        public void Dispose()
        {
            if (gcEnum != null)
            {
                gcEnum.Dispose();
            }
        }
    }
}
