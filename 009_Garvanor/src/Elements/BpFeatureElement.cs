/*
 * Draws a base-pair interval as a wheat box edged with the given pen, falling back to a horizontal
 * line when its screen height is zero; the name argument is not kept.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using NorveRel.CommonModels;
using LandaNor.EngineLib;

namespace Garvanor.Elements
{
    public class BpFeatureElement : BaseElement
    {
	    public BpIntervalModel Model;
        private readonly Pen pen;

        public BpFeatureElement(RectangleF rectInParent, string name, Pen pen, BpIntervalModel model)
            : base(rectInParent)
        {
            this.Model = model;
            this.pen = pen;
        }

        public override void Render(PaintEventArgs args)
        {
            Rectangle rect = this.ScreenRect;
            // A zero-height box would leave nothing visible, so a line across its width is drawn
            // instead.
            if (rect.Height == 0)
            {
                args.Graphics.DrawLine(pen, rect.X, rect.Y, rect.Right, rect.Y);
            }
            else
            {
                args.Graphics.DrawFilledRectangle(pen, Brushes.Wheat, rect);
            }
        }
    }
}
