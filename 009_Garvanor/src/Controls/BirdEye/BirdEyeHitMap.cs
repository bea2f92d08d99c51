/*
 * Provides the base for bird's-eye tracks that draw a list of hits, each from Left to Right, as a
 * 10-pixel-wide column beside the map. The constructor copies the hits and sorts them by Left.
 * RenderContents draws every hit through RenderElement, then in a second pass marks the hits whose
 * ids the optional IHitSelector reports as selected and calls RenderSelection for them. HitTest
 * and OnElementMouseDown let a click select a single hit, and subclasses build the track models.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.Common;
using NorveRel.CommonModels;
using NorveRel.Search;
using Qualara.GUI;
using Qualara.IO;
using System.Linq;
using NorveRel.Plate;
using Qualara.Db;
using Garvanor.Tracks;
using System.Windows.Forms;

namespace Garvanor.Controls.BirdEye
{
    public abstract class BirdEyeHitMap<T> : BirdEyeChromosome
        where T : IHit
    {
        private readonly IHitSelector hitSelector;

        /// <summary>
        /// Copy of the constructor's hits ordered by Left, so HitTest reports the leftmost
        /// intersecting hit.
        /// </summary>
        protected readonly IList<T> sortedHits;

        /// <summary>
        /// Holds a selected hit together with the rectangle it was drawn in, so selection marks can
        /// be drawn after all elements.
        /// </summary>
        protected struct SelectedHitRenderInfo
        {
            public readonly T Hit;
            public readonly Rectangle Rect;

            public SelectedHitRenderInfo(T hit, Rectangle rect)
            {
                Hit = hit;
                Rect = rect;
            }
        }

        protected abstract void RenderElement(Graphics graphics,
                                              T searchHit,
                                              Rectangle safeRect);

        protected abstract void RenderSelection(Graphics graphics,
                                                T searchHit,
                                                Rectangle safeRect);

        protected abstract IList<TrackModel> DoCreateTrackModels();

        protected BirdEyeHitMap(IMapItem map,
                                IEnumerable<T> hits,
                                IHitSelector hitSelector)
            : base(map)
        {
            this.hitSelector = hitSelector;

            // Copying means later changes to the caller's sequence do not affect drawing or hit
            // testing.
            sortedHits = new List<T>(hits);
            sortedHits.Sort((x,
                             y) => x.Left.CompareTo(y.Left));

        }

        public override bool CanContainChildren => true;

        protected override void RenderContents(Graphics gr,
                                               float xOffset)
        {
            if (sortedHits.Count == 0)
                return;

            Rectangle r = TranslateScreenRect(ScreenRect);

            // Null when no selector was supplied; in that case no selection marks are drawn.
            ICollection<NumId> selectedIds = hitSelector?.SelectedHitIds;

            var selectedHits = new List<SelectedHitRenderInfo>();

            foreach (T hit in sortedHits)
            {
                var x = (int)(r.X + xOffset);
                int top = ParentControl.ModelToScreenY(hit.Left);
                int bottom = ParentControl.ModelToScreenY(hit.Right);

                // Height is bottom - top + 1, so a hit whose ends map to the same pixel is still
                // one pixel tall.
                var rr = new Rectangle(x,
                                       top,
                                       10,
                                       (bottom - top) + 1);

                RenderElement(gr,
                              hit,
                              rr);

                if (selectedIds != null && selectedIds.Contains(hit.Id))
                {
                    selectedHits.Add(new SelectedHitRenderInfo(hit,
                                                               rr));
                }
            }

            // Selection marks are drawn in a second pass so that elements drawn later cannot paint
            // over them.
            foreach (var selectedHit in selectedHits)
            {
                Rectangle rr = selectedHit.Rect;

                // A size-5 triangle sits one pixel left of the element's rectangle, centred
                // vertically on it.
                gr.FillTriangle(BLACK_BRUSH,
                                new Point(rr.X - 1,
                                          (rr.Y + rr.Bottom) / 2),
                                5,
                                DockStyle.Right);

                RenderSelection(gr,
                                selectedHit.Hit,
                                rr);
            }
        }

        /// <summary>
        /// Returns the first hit by ascending Left whose Left..Right interval has a valid
        /// intersection with nucRange, or null when none does.
        /// </summary>
        public override object HitTest(IntervalD nucRange,
                                       Point mouseLocation)
        {
            foreach (T hit in sortedHits)
            {
                var sh = new IntervalD(hit.Left, hit.Right);
                IntervalD inter = sh.Intersection(nucRange);
                if (inter.IsValid)
                    return hit;
            }

            return null;
        }

        /// <summary>
        /// Replaces the whole selection with the clicked hit's id; the click is ignored when there
        /// is no selector or when the element is not an IHit.
        /// </summary>
        public override void OnElementMouseDown(object element,
                                                Point mouseLocation)
        {
            if (hitSelector == null)
                return;

            if (element is IHit hit)
                hitSelector.SelectedHitIds =
                    new[]
                    {
                        hit.Id
                    };
        }

        public override IList<TrackModel> CreateTrackModels()
        {
            return DoCreateTrackModels();
        }

        public override IEnumerable<FileParseMessage> Validate()
        {
            return new List<FileParseMessage>();
        }

    }
}
