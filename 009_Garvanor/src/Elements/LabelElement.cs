/*
 * Draws a text label placed SHIFT_FROM_MARKER_X pixels right of its parent. Width starts at -1 and
 * is measured the first time the label renders; height comes from the shared static FontHeight.
 * Highlighting marks the parent as highlighted and notifies the MapStage found from the parent, if
 * there is one. The static MaxTrackWidth estimates a track's label column width from the lengths
 * of its interval names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Tracks;

namespace Garvanor.Elements
{
    public class LabelElement : AbstractBaseElement, IHighlightable
    {
        public const int SHIFT_FROM_MARKER_X = 20;

        public const int CHAR_WIDTH = 8;
        public const int LABEL_PADDING = 3;

        private const int NOT_INIT = -1;
        /// <summary>
        /// Shared by all labels. A label built while this is still -1 keeps that height until its
        /// first render copies the current value.
        /// </summary>
        public static float FontHeight = NOT_INIT;

        public LabelElement(string text, float yPos)
        {
            // A width of NOT_INIT marks the label as not yet measured; Render checks for it.
            this.RectInParent = new RectangleF(SHIFT_FROM_MARKER_X, yPos, NOT_INIT, FontHeight);
            this.Name = text;
            this.IsHighlightAllowed = true;
        }

        #region Overrides of AbstractBaseElement

        public override string Name {
            get;
            set;
        }

        public override Brush BackBrush
        {
            get
            {
                return Globals.LABEL_BRUSH;
            }
            set
            {
            }
        }

        public override Brush HighlightBrush
        {
            get
            {
                return Globals.LABEL_BRUSH_HIGHLIGHTED;
            }
            set
            {
            }
        }


        public override Control DrawingControl { get; set; }

        public override int ZIndex
        {
            get
            {
                return 1;
            }
            set
            {
            }
        }

        public override Rectangle DirtyRectangle
        {
            get
            {
                // Widened by LABEL_PADDING so that repainting also covers the highlight or
                // selection frame.
                return ExpandForHighlight(base.DirtyRectangle);
            }
        }

        public override void Render(PaintEventArgs args)
        {
            this.Render(args, null);
        }

        public void Render(PaintEventArgs args, [CanBeNull]Brush customBrush)
        {
            Graphics g = args.Graphics;
            // Measures only once. Changing Name later does not resize the label unless Width is
            // set back to a negative value.
            if (this.RectInParent.Width < 0)
            {   // was not rendered before
                SizeF size = g.MeasureString(this.Name, Globals.FontLabel);
                this.Width = size.Width;
                this.Height = FontHeight;   // height is not changed
            }
            Rectangle screenRect = this.ScreenRect;

            // draw highlight
            if (this.IsHighlighted || this.IsStickyHighlighted)
            {
                g.DrawRectangle(Globals.LABEL_PEN_HIGHLIGHTED, ExpandForHighlight(screenRect));
            }
            else if (this.IsSelected)
            {
                var r = ExpandForHighlight(screenRect);
                g.FillRectangle(Globals.LABEL_BRUSH_SELECTED_BG, r);
                g.DrawRectangle(Globals.MARKER_LINE_PEN_SELECTED, r);
            }

            // Brush priority: an explicit customBrush, then the selected brush, then the current
            // brush.
            g.DrawString(this.Name, Globals.FontLabel,
                customBrush ?? (this.IsSelected ? Globals.LABEL_BRUSH_SELECTED : this.CurrentBrush)
                , screenRect.X, screenRect.Y);
        }

        private static Rectangle ExpandForHighlight(Rectangle rect)
        {
            return new Rectangle(rect.Left, rect.Top, rect.Width + LABEL_PADDING, rect.Height);
        }

        public override Rectangle ScreenRect
        {
            get
            {
                // Only the vertical position follows ParentScaleY; X, width and height stay in
                // unscaled pixels.
                return new Rectangle(
                    (int) (this.parentOffset.X + this.RectInParent.Left),
                    (int) (this.parentOffset.Y + (this.RectInParent.Top * this.ParentScaleY)),
                    (int) this.RectInParent.Width,
                    (int) this.RectInParent.Height);
            }
        }

        public override void Highlight()
        {
            // Requires a parent. The parent is flagged before base highlighting, and MapStage
            // receives the label as sender.
            this.Parent.IsHighlighted = true;
            base.Highlight();
            var mapStage = FindDrawingControl(this.Parent) as MapStage;
            mapStage?.MapStage_HighlightMarker(this, null);
        }

        public override void UnHighlight()
        {
            this.Parent.IsHighlighted = false;
            base.UnHighlight();
            var mapStage = FindDrawingControl(this.Parent) as MapStage;
            mapStage?.MapStage_UnHighlightMarker(this, null);
        }

        public event MouseEventHandler LeftClick;

        public override void RaiseLeftClicks(object sender, MouseEventArgs args)
        {
            if (this.LeftClick != null) this.LeftClick(sender, args);
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Returns 0 for an empty track. Names that are null count as length 0.
        /// </summary>
        private static int MaxLabelLength([NotNull] TrackModel trackModel)
        {
            return trackModel.Intervals.Count <= 0 ?
                0 : 
                trackModel.Intervals.Max(i => i.Name == null ? 0 : i.Name.Length );
        }

        private static int MaxLabelLengthIgnoringTop5Perc([NotNull] TrackModel trackModel)
        {
            if (trackModel.Intervals.Count > 0) {
                List<int> lst = trackModel.Intervals.Select(i => i.Name?.Length ?? 0).ToList();
                lst.Sort();
                // Picks the value at the 95% position of the sorted lengths. With 100 names this
                // is index 95; with 20 names it is index 19, which is still the maximum.
                return lst[(int)(lst.Count * 0.95)];
            }

            return 0;
        }

        public static int MaxTrackWidth([NotNull] TrackModel trackModel, [CanBeNull] Control control)
        {
            using (Graphics g = (control ?? MainForm.MapStage).CreateGraphics()) {
                int maxLabelLength = MaxLabelLength(trackModel);
                int maxLabelLengthIgnoringTop5Perc = MaxLabelLengthIgnoringTop5Perc(trackModel);

                // in order to prevent from too wide labels we'll ignore 5% of longest labels
                if (maxLabelLengthIgnoringTop5Perc < maxLabelLength * 0.9) {
                    maxLabelLength = maxLabelLengthIgnoringTop5Perc;
                }

                int max = 150;
                // The measured length is a run of 'W' characters, a wide glyph, plus the marker
                // shift. The result is capped at 150 pixels.
                SizeF labelWidth = g.MeasureString(new string('W', maxLabelLength), Globals.FontLabel);
                return Math.Min(max, (int) labelWidth.Width + SHIFT_FROM_MARKER_X);
            }
        }
        #endregion
    }
}
