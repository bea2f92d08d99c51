/*
 * Abstract base for elements drawn on a HorStageControl, each supplying its own Render. The
 * horizontal position and width are zoomed and scrolled by that control, while the vertical
 * position and height are used as given.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LandaNor.EngineLib.Hor
{
    public abstract class HorBaseElement
    {
        public HorStageControl DrawingControl;
        public         float         X;
        public         float         Width;
        public         int           Y;
        public         int           Height;
        public         int           ZIndex;

        public abstract void Render(PaintEventArgs args);

        /// <summary>
        /// Базовая реализация, переопределять в потомках
        /// </summary>
        public virtual Rectangle ScreenRect
        {
            get
            {
                var p = DrawingControl;
                // DrawingControl must be set first. Example: X 10, Width 3.4, Zoom 2 and
                // ScrollOffsetX -5 give left 15 and width 6 after truncation.
                return new Rectangle((int) (X * p.Zoom + p.ScrollOffsetX), Y , (int)(Width*p.Zoom), Height);
            }
        }
    }
}
