using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// The middle column of the rectangle, rounded down.
        /// </summary>
        public static int CenterX(this Rectangle rect) => rect.Left + rect.Width / 2;

        /// <summary>
        /// The middle row of the rectangle, rounded down.
        /// </summary>
        public static int CenterY(this Rectangle rect) => rect.Top + rect.Height / 2;

        public static Point Center(this Rectangle rect) => new Point(rect.CenterX(), rect.CenterY());
    }
}
