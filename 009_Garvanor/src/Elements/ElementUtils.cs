/*
 * Calls element.RenderBusyRange once for each interval that
 * visibleNucRange.Minus(model.LoadedNucRange) yields; this covers visible stretches not yet
 * loaded.
 */
using System.Drawing;
using Qualara;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
    public static class ElementUtils
    {
        public static void RenderBusyRange(Graphics g, IHasBusyRange element, Interval visibleNucRange, TrackModel model) {
            foreach (Interval interval in visibleNucRange.Minus(model.LoadedNucRange)) {
                element.RenderBusyRange(g, interval);
            }
        }
    }
}
