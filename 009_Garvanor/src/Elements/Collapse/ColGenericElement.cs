/*
 * A marker element for an interval model, drawn as a pin at a fixed shelf position with its span
 * taken from the model. Its screen rectangle ignores the stack offset and vertical scale, so all
 * such markers share the panel's top shelf.
 */
using System.Drawing;
using Qualara.Common;
using NorveRel.CommonModels;
using Garvanor.Controls.Collapse;
using Garvanor.Tracks;

using IStackableElement = Garvanor.Elements.Collapse.IStackableElement;

namespace Garvanor.Elements.Collapse
{
    public class ColGenericElement : ColBaseElement, ITrackFeature
    {
        public const int LINEH = 5;
        /// <summary>
        /// Two line heights plus one, so 11 px.
        /// </summary>
        public const int DEFAULT_H = LINEH * 2 + 1;

        public MarkerIntervalModel Model { get; internal set; }

        public Point PinPosition
        {
            get { return GetPinPosition(ScreenRect); }
        }

        public static Point GetPinPosition(Rectangle markerScreenRect)
        {
            // The pin point is centred horizontally and sits 6 + LINEH = 11 px below the marker's
            // top.
            return new Point((markerScreenRect.Left + markerScreenRect.Right) / 2, markerScreenRect.Top + 6 + LINEH);
        }

        /// <summary>
        /// Uses ShelfTopOffset and the raw Height instead of Y and ScaleY, so stacking does not
        /// move these markers and no GAPY is added.
        /// </summary>
        public override Rectangle ScreenRect
        {
            get
            {
                var cont = Container;
                return new Rectangle((int)(X * cont.Zoom + cont.ScrollOffsetX), ParentPanel.ShelfTopOffset, (int)(Width * cont.Zoom), Height);
            }
        }

        public ColGenericElement(MarkerIntervalModel span, CollapsePanel panel, CollapseContainerControl container)
        {
            Model = span;
            Height = DEFAULT_H;
            ParentPanel = panel;
            Container = container;
            // NucSpan must be set before AdjustPositionsFromModel reads it; model coordinates are
            // truncated to int.
            NucSpan = new Interval((int)span.Start, (int)span.End);
            AdjustPositionsFromModel();
        }

        public sealed override Interval NucSpan{ get; set; }

        protected virtual void RenderPin(Rectangle sr, ColPanelPaintRequest e)
        {
            e.Graphics.RenderMarkerPin(sr, PinPosition, IsHighlighted || IsStickyHighlighted);
        }

        public override void Render(ColPanelPaintRequest e)
        {
            RenderPin(ScreenRect, e);
        }

        public string Label
        {
            get
            {
                return Model.Name;
            }
        }
    }
}
