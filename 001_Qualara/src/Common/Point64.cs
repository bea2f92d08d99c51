/*
 * Holds a mutable pair of 64-bit coordinates; the Size constructor widens int width and height,
 * and IsEmpty is true only at the origin.
 */
using System.Drawing;

namespace Qualara.Common
{
    public struct Point64
    {
        public Point64(Size sz)
        {
            X = sz.Width;
            Y = sz.Height;
        }

        /// <summary>
        /// Sets both to one value: new Point64(7) is (7, 7).
        /// </summary>
        public Point64(long dw)
        {
            X = dw;
            Y = dw;
        }

        public Point64(long x, long y)
        {
            X = x;
            Y = y;
        }

        public static readonly Point64 Empty = new Point64(0, 0);

        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty => X == 0 && Y == 0;
        public long X { get; set; }
        public long Y { get; set; }
    }
}
