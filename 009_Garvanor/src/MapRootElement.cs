/*
 * Root element of a map drawing surface that mirrors its line and ribbon connector-set children in
 * two side lists, so rendering can reach them by type. AddChild and RemoveChild update those lists
 * after the base call. Render clears the background, picks smoothing and text quality, pushes the
 * stage's draft flag into the line sets, draws visible children in z order, then draws ribbon
 * plate overlays. ChangeScaleY zooms draggable children in five refreshed steps while an animation
 * flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor;
using LandaNor.EngineLib;
using Garvanor.Controls;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Properties;

namespace Garvanor
{
    public class MapRootElement : RootElement
    {
        private readonly IList<LineConnectorSetElement> lineConnectorSets;
        private readonly IList<RibbonConnectorSetElement> ribbonConnectorSets;

        public MapRootElement()
        {
            lastNDrawnConnectors = 0;
            lineConnectorSets = new List<LineConnectorSetElement>();
            ribbonConnectorSets = new List<RibbonConnectorSetElement>();
        }

        private const long MAX_RENDER_TIME_MILLIS = 500;
        private int lastNDrawnConnectors;
        private long lastRenderTime;

        public override void AddChild(AbstractBaseElement child, int zIndex)
        {
            base.AddChild(child, zIndex);
            // Each child lands in at most one side list; any other child only goes to the base
            // list.
            var lcset = child as LineConnectorSetElement;
            if (lcset != null) lineConnectorSets.Add(lcset);
            else
            {
                var rcset = child as RibbonConnectorSetElement;
                if (rcset != null) ribbonConnectorSets.Add(rcset);
            }
        }

        public override void RemoveChild(AbstractBaseElement childToRemove)
        {
            base.RemoveChild(childToRemove);
            var lcset = childToRemove as LineConnectorSetElement;
            if (lcset != null) lineConnectorSets.Remove(lcset);
            else
            {
                var rcset = childToRemove as RibbonConnectorSetElement;
                if (rcset != null) ribbonConnectorSets.Remove(rcset);
            }
        }

        public override void CollectAlwaysOnTop(ICollection<AbstractBaseElement> elements)
        {
            // Only a MapStage supplies plates; with any other drawing control nothing is added.
            var stage = DrawingControl as MapStage;
            if (stage == null) return;

            foreach (var o in stage.GetDisplayedPlates()) o.CollectAlwaysOnTop(elements);
        }

        public override void Render(PaintEventArgs args)
        {
            args.Graphics.Clear(GraphicsExtension.BrushColor(BackBrush));
            // Without a StageControl only the cleared background is drawn.
            if (!(DrawingControl is StageControl)) return;

            var draftMode = false;
            var stage = DrawingControl as MapStage;
            if (stage != null) draftMode = stage.IsDraft;

            // Lower smoothing quality while the mouse is down or an animation runs, to stay responsive
            var sm = StageControl.IsMouseDown || StageControl.InAnimation
                ? System.Drawing.Drawing2D.SmoothingMode.HighSpeed
                : System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            args.Graphics.SmoothingMode = sm;

            var tm = Settings.Default.UseClearType
                ? System.Drawing.Text.TextRenderingHint.ClearTypeGridFit
                : System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            args.Graphics.TextRenderingHint = tm;

            // Set before the child loop so line sets draw with this frame's draft flag, which
            // stays false unless the control is a MapStage.
            foreach (var cSet in lineConnectorSets) cSet.DraftMode = draftMode;
            foreach (var child in zList)
                if (child.IsVisible) child.Render(args);

            // Overlays are drawn after every child so they appear on top; hidden ribbon sets are
            // skipped.
            foreach (var cSet in ribbonConnectorSets)
            {
                if (!cSet.IsVisible) continue;
                cSet.RenderPlateOverlays(args);
            }
        }

        protected override void OnMouseUp(object sender, MouseEventArgs args)
        {
            // Clearing the flag and invalidating makes the next paint use high quality smoothing.
            StageControl.IsMouseDown = false;
            DrawingControl.Invalidate();
        }

        public override void ChangeScaleY(object sender, MouseEventArgs e)
        {
            // With no children, a wheel zoom resets the scale instead.
            if (zList.Count == 0)
            {
                ResetScale();
                return;
            }
            var scaleF = AbstractBaseElement.PredictScaleFactor(e.Delta, AbstractBaseElement.WheelZoomIncrement);
            // Zooming in is refused when any child's combined Y scale would pass 50000, e.g. 100 *
            // 100 * 6 = 60000.
            if (zList.Any(o => scaleF > 1 && o.ScaleY * ScaleY * scaleF > 50000)) return;
            StageControl.InAnimation = true;
            var delta = 1;
            // A wheel delta of 120 gives 4; otherwise each step uses 1.
            if (AbstractBaseElement.IsMouseWheelSpeedSensitive) delta = System.Math.Abs(e.Delta / 30);
            var list = zList.OfType<DraggableElement>().ToList();
            // Each synchronous refresh shows one step with high speed smoothing; the final
            // Invalidate repaints at high quality.
            for (var i = 0; i < 5; i++)
            {
                // When zooming out, a draggable that can limit zoom is skipped once its combined
                // scale would fall below 0.01.
                foreach (var d in list)
                    if (e.Delta >= 0 || !d.CanLimitZoom || !(d.ScaleY * ScaleY * scaleF < 0.01f))
                        d.PerformZoomStep(e.Y, delta, e.Delta);
                DrawingControl.Refresh();
            }
            StageControl.InAnimation = false;
            DrawingControl.Invalidate();
        }
    }
}
