using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using EvvoLia.Annotation;
using LandaNor.EngineLib.Hor;

namespace Garvanor.Elements
{
    /// <summary>
    /// gene element for "Annotated genes" stages
    /// </summary>
    public class HorAnnotElement : HorBaseElement
    {
        /// <summary>
        /// Gene coordinates with strand and exon spans; AdjustScale and Render read them.
        /// </summary>
        public GeneCoords GeneCoords;
        private bool showExons;
        public const int BARH = 8;

        private readonly Pen pen;
        private readonly TextureBrush brush;

        /// <summary>
        /// DrawingControl must be set before AdjustScale, because that method reads the control's
        /// logical offset and scale.
        /// </summary>
        public HorAnnotElement(HorStageControl parent, GeneCoords geneCoords, Pen pen, TextureBrush brush)
        {
            this.DrawingControl = parent;
            this.GeneCoords = geneCoords;
            this.AdjustScale();
            this.Y = 0;
            this.Height = BARH;
            this.pen = pen;
            this.brush = brush;
        }

        /// <summary>
        /// Draws one gene bar on a HorStageControl. When zoomed in far enough, it draws a centre
        /// line with a box for each exon; otherwise it draws one solid box.
        /// </summary>
        public override void Render(PaintEventArgs args)
        {
            Graphics g = args.Graphics;
            var screenRect = this.ScreenRect;
            var stageControl = this.DrawingControl;
            // Exons are shown while 100 / ScaleX is below 10000, that is, while ScaleX is above
            // 0.01. At 0.02 the value is 5000 and exons appear; at 0.005 it is 20000 and the whole
            // bar is drawn.
            this.showExons = 100/stageControl.ScaleX < 10000; 
            this.brush.ResetTransform();
            // On the direct strand the texture is anchored at the bar's left edge. On the opposite
            // strand it is anchored at the right edge and half a bar lower, which shifts the
            // pattern's phase.
            this.brush.TranslateTransform(this.GeneCoords.Span.IsDir ? screenRect.X : screenRect.Right,
                                     screenRect.Y + (this.GeneCoords.Span.IsDir ? 0 : BARH / 2));
            if (this.showExons) {
                // draw horizontal line between exons
                var centerY = screenRect.Y + screenRect.Height / 2;
                g.DrawLine(this.pen, screenRect.X, centerY, screenRect.Right - 1, centerY);
                foreach (var span in this.GeneCoords.Exons)
                {
                    // Exon positions use the control's ScaleX and ScrollOffsetX, not the
                    // LogicalScaleX used by AdjustScale. For Left 1500, offset 1000, ScaleX 0.1
                    // and scroll 20, x is 70. Width is at least 1 pixel.
                    double x = (span.Left - stageControl.LogicalOffset)*stageControl.ScaleX + stageControl.ScrollOffsetX;
                    var w = System.Math.Max((int) (span.Length*stageControl.ScaleX), 1);
                    g.DrawFilledRectangle(this.pen, this.brush, new Rectangle((int) x, screenRect.Y, w, screenRect.Height));
                }
            } else {
                g.DrawFilledRectangle(this.pen, this.brush, screenRect);
            }
        }



        /// <summary>
        /// Converts the gene span to logical X and width: (Left - LogicalOffset) * LogicalScaleX.
        /// </summary>
        public void AdjustScale()
        {
            this.X = (float)((this.GeneCoords.Span.Left - this.DrawingControl.LogicalOffset) * this.DrawingControl.LogicalScaleX);
            this.Width = (float)(this.GeneCoords.Span.Length * this.DrawingControl.LogicalScaleX);
        }

        /// <summary>
        /// Builds an 8×8 tile in the given colour with a darker '&gt;' shape, made of two lines
        /// from the left corners to the centre.
        /// </summary>
        public static TextureBrush CreateTexture(Color methodColor)
        {
            int size = BARH;
            var bitmap = new Bitmap(size, size);
            using (var pen = new Pen(methodColor.DarkerColor()))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                int centre = size / 2;
                graphics.Clear(methodColor);
                graphics.DrawLine(pen, 0, 0, centre, centre);
                graphics.DrawLine(pen, 0, size, centre, centre);
                return new TextureBrush(bitmap);
            }
        }
    }
}
