/*
 * Caches the motif intervals of each strand after they are cut to the visible nucleotide window,
 * so repeated paints with the same view reuse them. Both cached lists are dropped together when
 * the window, offset or scale changes. Clear drops them when the motif lists change, since the
 * lists are not part of the cache key.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
    public class MotifsVisibleIntervals
    {
        private IList<IntLightInterval> MotifsPCutted;
        private IList<IntLightInterval> MotifsNZoomCutted;
        private int firstVisibleNuc;
        private int lastVisibleNuc;
        private double nucOffset;
        private double pixPerNuc;

        public IList<IntLightInterval> GetVisibleMotifsIntervals(IList<IntLightInterval> motifs, int firstVisibleNuc, int lastVisibleNuc, double nucOffset, double pixPerNuc, bool isDir)
        {
            // Any change in window, offset or scale drops the cut lists of both strands at once.
            if (this.firstVisibleNuc != firstVisibleNuc || this.lastVisibleNuc != lastVisibleNuc ||
                this.nucOffset != nucOffset || this.pixPerNuc != pixPerNuc)
            {
                this.firstVisibleNuc = firstVisibleNuc;
                this.lastVisibleNuc = lastVisibleNuc;
                this.nucOffset = nucOffset;
                this.pixPerNuc = pixPerNuc;
                MotifsPCutted = MotifsNZoomCutted = null;
            }
            var intervals = isDir ? MotifsPCutted : MotifsNZoomCutted;
            // With a zero or negative scale nothing is cut and null is returned.
            if (intervals == null && pixPerNuc > 0)
            {
                // Smallest length that spans one pixel. For example, 0.25 pixels per nucleotide
                // gives 4.
                var minSize = (int)System.Math.Ceiling(1 / pixPerNuc);
                // The window is shifted back by the integer part of nucOffset before cutting.
                intervals = GraphicsExtension.CutAndSplitIntervals(motifs,
                    this.firstVisibleNuc - (int)this.nucOffset, this.lastVisibleNuc - (int)this.nucOffset, minSize).ToList();
                if (isDir)
                {
                    MotifsPCutted = intervals;
                }
                else
                {
                    MotifsNZoomCutted = intervals;
                }
            }

            return intervals;
        }

        public void Clear()
        {
            MotifsPCutted = MotifsNZoomCutted = null;
        }
    }
}
