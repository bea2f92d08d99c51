using Qualara;
using Qualara.Blast;
using Qualara.Common;
using NorveRel.CommonModels;
using LandaNor;
using LandaNor.EngineLib;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Elements
{
    /// <summary>
    /// Rectangular object to be rendered wherever...
    /// </summary>
    public class BlastHspElement : BaseElement
    {
        public BlastHsp BlastHsp;
        public BlastResult BlastResult;
        private const int OFFSETX = 2;
        private const int SMALLWIDTH = 3;
        private const int BIGWIDTH = 15;

        /// <summary>
        /// Get the value of the component color of the element for display, according to the identity value.
        /// 
        /// The value is the lower the higher the identity.
        /// </summary>
        public static int GetColorComponentHsp(double identity)
        {
            // Colour falls as identity rises and is doubled, so it is 0 at 100% identity and
            // reaches 255 at 50% or lower. For example, 90% gives (int)25.5=25, times 2 = 50.
            return Math.Min((int)((100 - identity) * 2.55) * 2, 255);
        }

        /// <summary>
        /// Get the brush for the blast HSP element according to the identity and the orientation of the hsp.
        /// </summary>
        public static SolidBrush GetBrushForHsp(int col, bool isOpposite)
        {
            // Direct-strand hits are shaded red and opposite ones green. A lower component means a
            // stronger colour.
            if (!isOpposite)
                return new SolidBrush(Color.FromArgb(255, col, col));

            return new SolidBrush(Color.FromArgb(col, 255, col));
        }

        /// <summary>
        /// Get the brush for the blast HSP element according to the identity and the orientation of the hsp.
        /// </summary>
        public static SolidBrush GetBrushForHsp(double identity, bool isOpposite)
        {
            return GetBrushForHsp(GetColorComponentHsp(identity), isOpposite);
        }

        public static float GetWidthForHsp(double identity)
        {
            // Width grows linearly from 3 pixels at 50% identity or lower, e.g. 100% gives
            // 0.5*12+3 = 9. It never reaches BIGWIDTH.
            return (float)((Math.Max(identity - 50, 0) / 100f) * (BIGWIDTH - SMALLWIDTH) + SMALLWIDTH);
        }

        public BlastHspElement(double logicalScaleY, BlastResult blastResult)
        {
            this.BlastHsp = blastResult.BlastHsp;
            this.BlastResult = blastResult;

            // The top edge uses the smaller subject coordinate, so reversed hits are placed the
            // same way. The height is |end-start+1| in subject units, times the scale.
            this.RectInParent = new RectangleF(OFFSETX, (float)(Math.Min(blastResult.SubjectStart, blastResult.SubjectEnd) * logicalScaleY),
                GetWidthForHsp(BlastHsp.IdentityPct), (float)(Math.Abs(blastResult.SubjectEnd - blastResult.SubjectStart + 1) * logicalScaleY));
            // The flag is true only when both strands are D, yet the colour helper treats true as
            // opposite (green). The outline pen in Render uses the same test.
            this.BackBrush = GetBrushForHsp(BlastHsp.IdentityPct, BlastHsp.SStrand == ORI.DIR && BlastHsp.QStrand == ORI.DIR);

            if (blastResult.IsSelected)
            {
                this.IsSelected = true;
            }

            this.MouseEnters += new MouseEventHandler(DisplayHandCursor);
            this.MouseLeaves += new EventHandler(RestoreArrowCursor);
        }

        private void RestoreArrowCursor(object sender, EventArgs e)
        {
            this.DrawingControl.Cursor = Cursors.Arrow;
            MainForm.SetStatusText("");
            this.IsHighlighted = false;
        }

        private void DisplayHandCursor(object sender, MouseEventArgs args)
        {
            this.DrawingControl.Cursor = Cursors.Hand;
            MainForm.SetStatusText ("EValue: " + BlastHsp.Evalue.ToString());
            this.IsHighlighted = true;
        }

        public override void Render(PaintEventArgs args)
        {
            Graphics gr = args.Graphics;
            Rectangle rect = this.ScreenRect;
            Pen usedPen = (BlastHsp.SStrand == ORI.DIR && BlastHsp.QStrand == ORI.DIR) ? Pens.DarkGreen: Pens.DarkRed;

            if (this.BlastResult.IsSelected)
            {
                // A cyan band 20 pixels wide is drawn behind selected hits. For hits 1 pixel tall
                // or less it is 3 pixels tall so that it stays visible.
                if (rect.Height <= 1)
                    gr.FillRectangle(Brushes.Cyan, rect.X - OFFSETX, rect.Y - 1, 20, 3);
                else
                    gr.FillRectangle(Brushes.Cyan, rect.X - OFFSETX, rect.Y, 20, rect.Height);
            }

            if (rect.Height <= 1) // Too small, will render a line instead.
            {
                gr.DrawLine(usedPen, rect.X, rect.Y, rect.Right, rect.Y);
            }
            else
            {
                gr.FillRectangle(this.BackBrush, rect);
                gr.DrawRectangle(usedPen, rect);
            }
        }
    }
}
