/*
 * Draws one BLAST HSP as a horizontal arrow bar inside a CollapseBlastRunPanel, with a fill colour
 * that follows the strand and an opacity that follows percent identity. The constructor takes the
 * HSP's genome span and builds its brushes once. UpdateScale sets the vertical position from
 * Level2 and the panel's shelf settings, and ScreenRect turns the model X and width into pixels
 * through the container's zoom and scroll. Render and RenderShadow draw from CachedScreenRect, not
 * ScreenRect, so that property has to be filled before painting. Turning highlighting on or off
 * marks this element's hit as current or clears it in the panel helper.
 */
using System;
using System.Drawing;
using Qualara.Common;
using NorveRel.CommonModels;
using NorveRel.Plate;
using Qualara.GUI;
using LandaNor.Balloon;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;

namespace Garvanor.Controls.Collapse
{
    public class CollapseBlastHspElement : ColBaseElement, IBlastHspElement, IStackableElement
    {
        #region member variables
        /// <summary>
        /// Assigned to Height in the constructor, but ScreenRect takes its height from
        /// ParentPanel.ElementHeight instead.
        /// </summary>
        public const int DEFAULT_HEIGHT = 6;
        /// <summary>
        /// Kept as the concrete panel type so BlastModel, Helper, HighlightBrush and the shelf
        /// values can be reached without casting ParentPanel.
        /// </summary>
        readonly CollapseBlastRunPanel parentBlastPanel;
        readonly Brush fillBrush;
        readonly Brush shadowBrush;
        readonly Pen outlinePen;
        /// <summary>
        /// Vertical pixel position of the bar; it stays 0 until UpdateScale runs.
        /// </summary>
        int _y;
        #endregion // member variables

        #region ILevelableElement
        public BlastHspBase Hsp { get; private set; }
        public double PercentIdentity { get { return Hsp.PercentIdentity; } }
        public BlastHit Hit { get; private set; }
        #endregion // ILevelableElement

        #region IScaleAcceptor
        public override Interval NucSpan { get; set; }
        #endregion // ILevelableElement

        /// <summary>
        /// Create the element
        /// </summary>
        /// <param name="parentBlastPanel">The parent pane UI element</param>
        /// <param name="hsp">The base object of the block</param>
        /// <param name="hit">The hit the block belongs to</param>
        public CollapseBlastHspElement(CollapseBlastRunPanel parentBlastPanel, BlastHspBase hsp, BlastHit hit)
        {
            Hsp = hsp;
            this.parentBlastPanel = parentBlastPanel;
            ParentPanel = parentBlastPanel;
            Container = parentBlastPanel.ParentContainer;

            Hit = hit;
            // The span's IsDir chooses both the fill colour and the direction of the arrow drawn
            // in Render.
            NucSpan = hsp.GenomeSpan;

            _y = 0;
            Height = DEFAULT_HEIGHT;

            AdjustPositionsFromModel();

            // Forward-strand spans use the model's DirColor and reverse-strand spans use OppColor.
            var color = NucSpan.IsDir ? parentBlastPanel.BlastModel.DirColor : parentBlastPanel.BlastModel.OppColor;
            // The helper maps percent identity to an alpha value that the fill and shadow brushes
            // share; the outline pen uses the base colour without that alpha.
            int alpha = parentBlastPanel.Helper.GetAlpha(Hsp.PercentIdentity);
            fillBrush = new SolidBrush(Color.FromArgb(alpha, color));
            shadowBrush = new SolidBrush(Color.FromArgb(alpha, Color.Black));
            outlinePen = new Pen(color);
        }

        #region IScaleAcceptor Methods
        public void UpdateScale(float scale, Rectangle parentScreenRect)
        {
            // Integer division puts two levels on each shelf: with ShelfPitch 8 and ShelfTopOffset
            // 3, Level2 of 2 or 3 gives 2/2*8+3 = 11.
            _y = Level2 / 2 * ParentPanel.ShelfPitch + ParentPanel.ShelfTopOffset;
        }
        #endregion // IScaleAcceptor Methods

        #region ISpaceElement

        public override Rectangle ScreenRect
        {
            get
            {
                var container = Container;
                // For example, X 1000, Zoom 0.05 and ScrollOffsetX -20 give a left edge of 30, and
                // a width of 15 becomes 0.75, which truncates to 0 and is then raised to 1 pixel.
                return new Rectangle(
                    (int)((X * container.Zoom) + container.ScrollOffsetX),
                    _y,
                    Math.Max(1, (int)(Width * container.Zoom)),
                    ParentPanel.ElementHeight)
                    .SafeRectH();
            }
        }

        public Rectangle CachedScreenRect { get; set; }

        #endregion // ISpaceElement

        public override bool IsHighlighted
        {
            get { return base.IsHighlighted; }
            set
            {
                // The setter does nothing when the value is unchanged, so repeated hover events
                // cause no extra helper calls or repaints.
                if (base.IsHighlighted != value)
                {
                    base.IsHighlighted = value;

                    bool invalidate;
                    // The helper reports whether the current hit really changed, and the panel is
                    // repainted only in that case.
                    if (value)
                        invalidate = parentBlastPanel.Helper.UpdateCurrentHit(Hit, Hsp);
                    else
                        invalidate = parentBlastPanel.Helper.ClearCurrentHit(Hit);

                    if(invalidate)
                        parentBlastPanel.Invalidate();
                }
            }
        }

        /// <summary>
        /// called by the parent panel to paint the blasthsp element
        /// </summary>
        public override void Render(ColPanelPaintRequest args)
        {
            var graphics = args.Graphics;
            var r = CachedScreenRect;

            // An empty cached rectangle means there is nothing to draw.
            if (r.IsEmpty)
                return;

            if (r.Width < 1)
                r.Width = 1; 

            Brush brush; 
            Pen pen;

            // An element also counts as highlighted when its hit is the helper's hit under the
            // mouse, so every HSP of the hovered hit lights up together.
            if (IsHighlighted || Hit == parentBlastPanel.Helper.HitUnderMouse)
            {
                brush = parentBlastPanel.HighlightBrush;
                pen = outlinePen;
            }
            else
            {
                brush = fillBrush;
                // Bars that are not highlighted get no outline.
                pen = null;
            }
            graphics.RenderHorizontalArrowBar(brush, pen, r, NucSpan.IsDir);
        }

        public void RenderShadow(ColPanelPaintRequest args)
        {
            var graphics = args.Graphics;
            var r = CachedScreenRect;

            // The shadow keeps the cached X and width but sits at a fixed height one shelf below
            // the top offset, in black at the identity alpha.
            graphics.FillRectangle(shadowBrush, r.X,
                parentBlastPanel.ShelfTopOffset + parentBlastPanel.ShelfPitch,
                r.Width, parentBlastPanel.ElementHeight);
        }
    }
}
