/*
 * Draws a chromosome bar as a dark gray rectangle with a black border filling its screen
 * rectangle, and sets its hit type to none.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.QtlModels;
using LandaNor.EngineLib;

namespace Garvanor.Elements
{
    class ChromElement : BaseElement
    {
		public const int WIDTH = 5;

        public ChromElement(QtlMapModel map)
        {
            HitType = HitTypes.None;
        }

        public override void Render(PaintEventArgs args)
        {
            Graphics gr = args.Graphics;
            Rectangle r = ScreenRect;
            gr.DrawFilledRectangle(Pens.Black, Brushes.DarkGray, r);
        }
    }
}
