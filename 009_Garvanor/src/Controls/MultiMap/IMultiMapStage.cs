/*
 * Multi-map view for a stage drawn inside a settable Viewport rectangle. Each mouse handler
 * returns a bool to its caller. The stage can also zoom around a unit by a factor, scroll to a
 * unit, and auto-arrange. It can zoom either the whole stage or a single line into an IntervalD
 * region.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    public interface IMultiMapStage : IMultiMapView
    {
        Rectangle Viewport { get; set; }

        bool HandleMouseMove(MouseEventArgs e);

        bool HandleMouseDown(MouseEventArgs e);

        bool HandleMouseUp(MouseEventArgs e);

        bool HandleMouseClick(MouseEventArgs e);

        bool HandleMouseWheel(MouseEventArgs e);

        bool HandleMouseOut(MouseEventArgs e);

        void ZoomAroundUnit(double unit, double factor);

        void ScrollToUnit(int unit);

        void AutoArrange();

        void ZoomStageIntoRegion(IntervalD zoomSpan);

        void ZoomLineIntoRegion(IVarietyLine line, IntervalD zoomSpan);

    }
}
