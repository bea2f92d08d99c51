using System.Collections.Generic;
using System.Drawing;

namespace Qualara.GUI
{
    /// <summary>
    /// Orders points from left to right, then from top to bottom.
    /// </summary>
    public class PointComparer : IComparer<Point>
    {
        public int Compare(Point a, Point b)
        {
            var c = a.X.CompareTo(b.X);
            return c != 0 ? c : a.Y.CompareTo(b.Y);
        }
    }
}
