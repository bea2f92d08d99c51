/*
 * Shows a chromosome as a column of lanes, one per lane model, over a steel-blue background. Each
 * lane draws a cached bitmap of grey horizontal lines, one per pixel row holding features, with
 * darkness set by the summed expression in that row against the control's global minimum and
 * maximum. The bitmap is built on first render and reused until InvalidateBmp clears it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using NorveRel.Expression;
using LandaNor.EngineLib.PanZoom;

namespace Garvanor.Elements.Expression
{
    public class ExprChromElement : PanZoomElement
    {
        public const int BETWEEN_CHROMS = 10;
        private const int TOP_PADDING = 5;
        private const int LEFT_PADDING = 2;

        /// <summary>
        /// Horizontal step between neighbouring chromosome columns: own width plus a 10 px gap.
        /// </summary>
        public int Pitch
        {
            get { return (int)(Width + BETWEEN_CHROMS); }
        }

        public ExprChromModel Model { get; private set; }

        public ExprChromElement(ExprChromModel mod, RectangleF rip)
        {
            Model = mod;
            // The width set here is overwritten after the lanes are added. Example: 3 lanes give 2
            // + 3*22 = 68, plus 2 = 70.
            RectInParent = new RectangleF(rip.X, rip.Y, Model.LaneModels.Count * ExprChromLaneElement.TRACK_WIDTH, rip.Height);
            int width = LEFT_PADDING;
            foreach (IExprChromLaneModel laneModel in Model.LaneModels)
            {
                var ele = new ExprChromLaneElement(laneModel, mod);
                // Lanes are inset by TOP_PADDING at the top and bottom and spaced PITCH apart.
                ele.RectInParent = new RectangleF(width, TOP_PADDING, ExprChromLaneElement.TRACK_WIDTH, rip.Height - TOP_PADDING * 2);
                width += ExprChromLaneElement.PITCH;
                AddChild(ele);
            }
            RectInParent.Width = width + LEFT_PADDING;
        }

        public override void Render(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(Brushes.LightSteelBlue, ScreenRect);
            base.Render(e);
        }
    }

    class ExprChromLaneElement : PanZoomElement
    {
        public const int TRACK_WIDTH = 20;
        public const int BETWEEN_TRACKS = 2;
        public const int PITCH = 22;

        Bitmap _bmp;
        public readonly IExprChromLaneModel LaneModel;
        public ExprChromModel ChromModel;

        public ExprChromLaneElement(IExprChromLaneModel laneModel, ExprChromModel chromModel)
        {
            LaneModel = laneModel;
            ChromModel = chromModel;
        }

        public override void Render(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle screenRect = ScreenRect;
            // The bitmap is 10 px wide and stretched to the lane rectangle. Its height is the lane
            // height at build time.
            if (_bmp == null) CreateBmp();
            if (_bmp != null) g.DrawImage(_bmp, screenRect.X, screenRect.Y, screenRect.Width, screenRect.Height);
        }

        private void CreateBmp()
        {
            _bmp = new Bitmap(10, (int)Height);
            var bmpGr = Graphics.FromImage(_bmp);
            bmpGr.Clear(Color.White);
            var graphPanel = DrawingControl as Garvanor.Controls.Expression.ExprChromsGraphControl;
            // Without the expected graph control, the bitmap stays white and is kept, so it is not
            // rebuilt until invalidated.
            if (graphPanel == null) return;
            float pixPerNuc = graphPanel.PixPerNuc;
            var expHash = new QualaraDictionary<int, float>();
            foreach (GeneExpressionFeature fl in LaneModel.GeneExpression)
            {
                int y = (int)(fl.Start * pixPerNuc);
                // Features that fall on the same pixel row have their expression values summed.
                expHash[y] += fl.ExpressionValue;
            }
            if (!graphPanel.HasExpressionValues) return;
            float globalMaxExpression = graphPanel.GlobalMaxExpression;
            float globalMinExpression = graphPanel.GlobalMinExpression;
            // When max equals min there is no range to scale by, so the bitmap stays white.
            if (globalMaxExpression > globalMinExpression)
            {
                foreach (KeyValuePair<int, float> kvp in expHash)
                {
                    // Minimum expression maps to white (255) and maximum to black (0). Example:
                    // min 0, max 10 and value 5 give 255 - 127 = 128.
                    int c = 255 - (int)(255 * (kvp.Value - globalMinExpression) / (globalMaxExpression - globalMinExpression));
                    using (var p = new Pen(Color.FromArgb(c, c, c)))
                    {
                        bmpGr.DrawLine(p, 0, kvp.Key, _bmp.Width, kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the cache makes the next Render rebuild the bitmap from the current scale and
        /// expression range.
        /// </summary>
        public void InvalidateBmp()
        {
            _bmp = null;
        }
    }


}
