using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor.EngineLib;
using JetBrains.Annotations;

namespace Garvanor.Elements.TrackPanels
{
    /// <summary>
    /// This class is to be attached to Plate objects.
    /// A new shim implementing a nicer looking name header.
    /// </summary>
    public class PlateHeader : BaseElement
    {
        #region Members

        /// <summary>
        /// The label gets this much extra width after measuring, so a label that would exactly fit
        /// still counts as oversized only past the available room.
        /// </summary>
        public const int LABEL_PADDING = 2; //Padding of the label
        public const int FADE_WIDTH = 5; //The width of the gradient region
        /// <summary>
        /// Fully transparent white on the left edge of the fade strip, so the label text shows
        /// through where the fade begins.
        /// </summary>
        public static readonly Color FADE_START = Color.FromArgb(0, 255, 255, 255); //Fading starts at left
        public static readonly Color FADE_END = Color.FromArgb(200, 255, 255, 255);//Fading ends at right

        private readonly Plate parentPlate; //Host plate
        /// <summary>
        /// Recomputed only when the label is first measured or the plate resizes; it decides
        /// whether hover shows a shadowed, widened header and whether the fade is painted.
        /// </summary>
        private bool isOversized; // Determine whether to show the shadow or not.
        /// <summary>
        /// Zero means not yet measured; Render measures it on first paint, so isOversized stays
        /// false until then.
        /// </summary>
        private int labelWidth; //The width of the label

        #endregion

        #region Constructor
        public PlateHeader([NotNull] Plate parent) : base(new RectangleF(15, 0, 15, 15))
        {
            parentPlate = parent;
            labelWidth = 0;
            isOversized = false;

            MouseEnters += PlateHeader_MouseEnters;
            MouseLeaves += PlateHeader_MouseLeaves;
            parentPlate.SizeChanged += parentPlate_SizeChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Check if the screen rect of this element is larger than the viewing area of the plate.
        /// - 3: The right padding of the element.
        /// - 15: The width of the on/off switch.
        /// - 1: It somehow appeared that the label may overflow by 1 pixel and fail, so give it 1 pixel of room.
        /// </summary>
        /// <param name="plateSr">PlateScreenRect</param>
        private void CheckOverSized([CanBeNull] Rectangle? plateSr = null)
        {
            if (plateSr == null) plateSr = parentPlate.ScreenRect;
            // Example: a plate 120 wide leaves 101 pixels, so a label of 102 or more is oversized.
            isOversized = labelWidth > plateSr.Value.Width - 3 - 15 - 1;
        }

        /// <summary>
        /// If the plate size has changed, check whether the header is oversized.
        /// </summary>
        private void parentPlate_SizeChanged(object sender, EventArgs e)
        {
            CheckOverSized();
        }

        /// <summary>
        /// Mouse enters header region.
        /// </summary>
        private void PlateHeader_MouseEnters(object sender, MouseEventArgs e)
        {
            Expand();
        }

        /// <summary>
        /// Highlight the header and redraw it if the label does not fit.
        /// </summary>
        public void Expand()
        {
            // Highlight is set before invalidating so the invalidation uses the widened
            // DirtyRectangle.
            IsHighlighted = true;
            if (isOversized) Invalidate();
        }

        /// <summary>
        /// Mouse leaves header region.
        /// </summary>
        private void PlateHeader_MouseLeaves(object sender, EventArgs e)
        {
            Collapse();
        }

        /// <summary>
        /// Redraw the header if the label does not fit and remove the highlight.
        /// </summary>
        public void Collapse()
        {
            // Invalidate runs while still highlighted, so the dirty area still covers the widened
            // shadow rect being erased.
            if (isOversized) Invalidate();
            IsHighlighted = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the screen rect of the current element.
        /// </summary>
        public override Rectangle ScreenRect => GetScreenRect(parentPlate.ScreenRect);

        /// <summary>
        /// DirtyRectangle is slightly smaller for some reason and artifacts may be left over when
        /// the cursor leaves the null switch trigger. Had to inflate it slightly.
        /// </summary>
        public override Rectangle DirtyRectangle
        {
            get
            {
                //If the label is not oversized, then just treat the highlighted rect as normal.
                if (!isOversized || !IsHighlighted) return base.DirtyRectangle;

                // ScreenRect is already widened to labelWidth here, since this branch runs only
                // when oversized and highlighted.
                Rectangle rect = ScreenRect;

                //Occupy the shadowed area.
                rect = GetShadowRect(rect);

                //This is to fix artifacts left by shadow rendering.
                rect.Inflate(2, 2);
                return rect;
            }
        }

        /// <summary>
        /// Generate a shadowed rectangle on the next level from the plate.
        /// </summary>
        private Rectangle GetShadowRect(Rectangle sr)
        {
            // Six pixels on the right and bottom leave room for the drop shadow drawn with offset
            // 3.
            return new Rectangle(sr.X, sr.Y, sr.Width + 6, sr.Height + 6);
        }

        /// <summary>
        /// Generate a screen rect based on the plate's screen rect.
        /// Used to double-check pre-calculated screenrect in render stage, not sure why.
        /// 
        /// -25 : The header should not be overlapping with the padding plus border-width plus header height(10)
        /// -15 : The header should be shifted from left edge by the padding width plus the on/off switch width
        /// -3  : Shrink the right side by the padding
        /// -1  : Account for label width fluctuation
        /// </summary>
        /// <param name="plateSr">PlateScreenRect</param>
        private Rectangle GetScreenRect(Rectangle? plateSr = null)
        {
            if (plateSr == null) plateSr = parentPlate.ScreenRect;
            int x = plateSr.Value.X + 15;
            // Sits 24 pixels above the plate top, clamped to 0 so a plate near the top edge does
            // not push the header off-screen.
            int y = Math.Max(0, plateSr.Value.Y - 25 + 1);
            // Clamped to 1 so a very narrow plate still yields a drawable, non-empty rectangle.
            int w = Math.Max(1, plateSr.Value.Width - 15 - 3 - 1);
            // Only while hovered and oversized does the header grow past the plate to show the
            // whole label.
            if (isOversized && IsHighlighted && labelWidth > w) w = labelWidth;
            return new Rectangle(x, y, w, 14);
        }

        #endregion

        #region Rendering

        public override void Render(PaintEventArgs args)
        {
            Render(args, null);
        }

        public void Render(PaintEventArgs args, Rectangle? plateSr)
        {
            if (Parent == null || parentPlate == null) return;
            if(plateSr == null) plateSr = parentPlate.ScreenRect;
            Graphics g = args.Graphics;//Current Graph
            Rectangle sr = GetScreenRect(plateSr); // Last defined rect for drawing.
            // Saved before any SetClip so the caller's clip can be put back at the end.
            RectangleF clipBounds = g.ClipBounds; // Restorable accessible rect.

            if (labelWidth <= 0) // Measure the label width
            {
                // Measured lazily because a Graphics is only available during painting.
                labelWidth = (int)g.MeasureString(parentPlate.Name, Globals.FontTitleBold).Width + LABEL_PADDING;
                CheckOverSized(plateSr);
            }

            if (IsHighlighted && isOversized) // If highlighted by mouse when oversized, use default shadow.
            {
                // Clip is widened to the shadow rect first, otherwise the shadow would be clipped
                // to the header.
                g.SetClip(GetShadowRect(sr)); // Render shadow outside of header region and track panel.
                g.DrawFilledRectangleWithShadow(Pens.Black, parentPlate.HandleBrush, sr, 3);
                // The label and fade must stay inside the header, so the clip is narrowed again
                // after the shadow.
                g.SetClip(sr); // Make sure restore original clip
            }
            else
            {
                g.SetClip(sr); // Make sure you don't draw over anything outside of the header.
                using (g.TemporarilySwitchTo(SmoothingMode.None))
                {
                    g.FillRectangle(parentPlate.HandleBrush, sr);
                }
            }

            g.DrawString(parentPlate.Name, Globals.FontTitleBold, Brushes.White, sr.X, sr.Y + 1);

            if (isOversized && !IsHighlighted) // Paint header fade if it's oversized
            {
                // The fade covers the last FADE_WIDTH pixels, where the label is cut off.
                Rectangle fadeRect = new Rectangle(sr.Right - FADE_WIDTH, sr.Top, FADE_WIDTH, sr.Height);
                using(LinearGradientBrush brush = new LinearGradientBrush(
                    fadeRect, FADE_START, FADE_END, LinearGradientMode.Horizontal)) // Fade effect
                {
                    g.FillRectangle(brush, fadeRect.X + 1, fadeRect.Y, fadeRect.Width - 1, fadeRect.Height);
                }   
            }
            // Must run on every path after SetClip, or later elements would paint under the
            // header's clip.
            g.SetClip(clipBounds); // Restore to drawable area
        }

        #endregion
    }
}
