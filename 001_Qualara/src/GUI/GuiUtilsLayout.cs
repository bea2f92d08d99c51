using System;
using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GuiUtils
    {
        /// <summary>
        /// The largest size of the width:height ratio that fits in a square of the given side,
        /// e.g. 200 for 400x100 gives 200x50. A missing side gives the square.
        /// </summary>
        public static Size FitAspectRatio(int side, double width, double height)
        {
            if (width <= 0 || height <= 0)
                return new Size(side, side);
            if (width >= height)
                return new Size(side, Math.Max(1, (int)(side * height / width)));
            return new Size(Math.Max(1, (int)(side * width / height)), side);
        }
    }
}
